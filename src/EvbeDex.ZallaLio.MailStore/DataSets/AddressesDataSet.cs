/*
 * Defines a typed DataSet with a single table, Address, whose rows each hold a name and a type
 * string, both mapped to XML attributes in the DataSet's namespace. The outer class creates the
 * table in InitClass and exposes it through Address. The table hands out typed AddressRow objects
 * through NewAddressRow and its NewRowFromBuilder override, and each row reads and writes its two
 * values through the column objects the table keeps. A row made by NewAddressRow is part of the
 * table only after AddAddressRow.
 */
namespace EvbeDex.ZallaLio.MailStore.DataSets {
    using System;
    using System.Data;
    
    
    /// <summary>
    /// accountList.xml: one Address row per mailbox, alias or list of a domain; type is "mailbox",
    /// "alias" or "list".
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.ToolboxItem(true)]
    public class AddressesDataSet : DataSet {
        
        /// <summary>
        /// Assigned only in InitClass during construction; the Address property hands out this same
        /// reference.
        /// </summary>
        private AddressDataTable tableAddress;
        
        public AddressesDataSet() {
            this.InitClass();
        }
        
        public AddressDataTable Address { get { return this.tableAddress; } }
        
        private void InitClass() {
            this.DataSetName = "AddressesDataSet";
            this.Namespace = "http://tempuri.org/AddressesDataSet.xsd";
            // Fixes the culture the tables use for string comparison and sorting, so results do
            // not change with the thread culture of the process that loads the file.
            this.Locale = new System.Globalization.CultureInfo("en-US");
            this.tableAddress = new AddressDataTable();
            base.Tables.Add(this.tableAddress);
        }
        
        [System.Diagnostics.DebuggerStepThrough()]
        public class AddressDataTable : DataTable {
            
            private DataColumn columnname;
            private DataColumn columntype;
            
            internal AddressDataTable() : base("Address") {
                this.InitClass();
            }
            
            internal DataColumn nameColumn { get { return this.columnname; } }
            internal DataColumn typeColumn { get { return this.columntype; } }
            
            /// <summary>
            /// The row must come from NewAddressRow on this table and not yet belong to a table;
            /// Rows.Add throws for a row that is already in one.
            /// </summary>
            public void AddAddressRow(AddressRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // Both are attributes qualified in the DataSet namespace (d2p1:name, d2p1:type).
                this.columnname = new DataColumn("name", typeof(string), null, System.Data.MappingType.Attribute);
                base.Columns.Add(this.columnname);
                this.columntype = new DataColumn("type", typeof(string), null, System.Data.MappingType.Attribute);
                base.Columns.Add(this.columntype);
                // ReadXml matches attributes by name and namespace, so a file must qualify name
                // and type with this exact namespace for them to fill these columns.
                this.columnname.Namespace = "http://tempuri.org/AddressesDataSet.xsd";
                this.columntype.Namespace = "http://tempuri.org/AddressesDataSet.xsd";
            }
            
            public AddressRow NewAddressRow() {
                return ((AddressRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new AddressRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(AddressRow);
            }
            
            /// <summary>
            /// Removes the row outright rather than marking it Deleted as DataRow.Delete does, so
            /// RejectChanges cannot bring it back.
            /// </summary>
            public void RemoveAddressRow(AddressRow row) {
                this.Rows.Remove(row);
            }
        }
        
        [System.Diagnostics.DebuggerStepThrough()]
        public class AddressRow : DataRow {
            
            private AddressDataTable tableAddress;
            
            internal AddressRow(DataRowBuilder rb) : base(rb) {
                this.tableAddress = ((AddressDataTable)(this.Table));
            }
            
            public string name {
                get {
                    try {
                        return ((string)(this[this.tableAddress.nameColumn]));
                    }
                    catch (InvalidCastException e) {
                        // A row whose attribute was absent holds DBNull there; the string cast
                        // fails and is rethrown as StrongTypingException, so check the cell with
                        // IsNull before reading when it may be absent.
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAddress.nameColumn] = value;
                }
            }
            
            public string type {
                get {
                    try {
                        return ((string)(this[this.tableAddress.typeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAddress.typeColumn] = value;
                }
            }
        }
    }
}
