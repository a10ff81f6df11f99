namespace EvbeDex.ZallaLio.MailStore.DataSets {
    using System;
    using System.Data;
    
    
    /// <summary>
    /// addressBook.xml. Nothing reads or writes a table of it yet, so it defines none; ReadXml
    /// takes the tables from the file.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.ToolboxItem(true)]
    public class AddressBookDataSet : DataSet {
        
        public AddressBookDataSet() {
            this.InitClass();
        }
        
        private void InitClass() {
            this.DataSetName = "AddressBookDataSet";
            this.Namespace = "http://tempuri.org/AddressBookDataSet.xsd";
            this.Locale = new System.Globalization.CultureInfo("en-US");
        }
    }
}
