/*
 * Defines a typed DataSet with two tables: AliasConfig, which holds the alias name as a child
 * element, and Address, which holds each target address as an attribute qualified in the DataSet
 * namespace. No key or relation joins the two tables, so an Address row is not tied to any
 * particular AliasConfig row. Rows are created through each table's New...Row method, which
 * reaches the NewRowFromBuilder override to return the typed row. They are kept only once added
 * with the matching Add...Row method, and each typed row reads its cell through the column object
 * its table keeps.
 */
namespace EvbeDex.ZallaLio.MailStore.DataSets {
    using System;
    using System.Data;
    
    
    /// <summary>
    /// aliasList.xml: the alias name and one Address row per target address.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.ToolboxItem(true)]
    public class AliasDataSet : DataSet {
        
        /// <summary>
        /// Both fields are set once in InitClass and returned unchanged by the AliasConfig and
        /// Address properties.
        /// </summary>
        private AliasConfigDataTable tableAliasConfig;
        private AddressDataTable tableAddress;
        
        public AliasDataSet() {
            this.InitClass();
        }
        
        public AliasConfigDataTable AliasConfig { get { return this.tableAliasConfig; } }
        public AddressDataTable Address { get { return this.tableAddress; } }
        
        private void InitClass() {
            this.DataSetName = "AliasDataSet";
            this.Namespace = "http://tempuri.org/AliasDataSet.xsd";
            // Fixes the culture used for string comparison and sorting in both tables, instead of
            // taking whatever culture the current thread has.
            this.Locale = new System.Globalization.CultureInfo("en-US");
            this.tableAliasConfig = new AliasConfigDataTable();
            base.Tables.Add(this.tableAliasConfig);
            // AliasConfig is added first, so Tables[0] is AliasConfig and Tables[1] is Address.
            this.tableAddress = new AddressDataTable();
            base.Tables.Add(this.tableAddress);
        }
        
        [System.Diagnostics.DebuggerStepThrough()]
        public class AliasConfigDataTable : DataTable {
            
            private DataColumn columnname;
            
            internal AliasConfigDataTable() : base("AliasConfig") {
                this.InitClass();
            }
            
            internal DataColumn nameColumn { get { return this.columnname; } }
            
            public void AddAliasConfigRow(AliasConfigRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // An element column, so the name is written as a child element of AliasConfig,
                // whereas each target address is an attribute of its Address element.
                this.columnname = new DataColumn("name", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnname);
            }
            
            public AliasConfigRow NewAliasConfigRow() {
                return ((AliasConfigRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new AliasConfigRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(AliasConfigRow);
            }
        }
        
        /// <summary>
        /// A separate type from AddressesDataSet.AddressDataTable, though it shares the name and
        /// the XML element name Address; this one has a single address column instead of name and
        /// type.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class AddressDataTable : DataTable {
            
            private DataColumn columnaddress;
            
            internal AddressDataTable() : base("Address") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            
            public void AddAddressRow(AddressRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // An attribute qualified in the DataSet namespace (d2p1:address).
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Attribute);
                base.Columns.Add(this.columnaddress);
                // The namespace has to match the one on the file's address attributes, or ReadXml
                // does not map them to this column.
                this.columnaddress.Namespace = "http://tempuri.org/AliasDataSet.xsd";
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
        }
        
        [System.Diagnostics.DebuggerStepThrough()]
        public class AliasConfigRow : DataRow {
            
            private AliasConfigDataTable tableAliasConfig;
            
            /// <summary>
            /// Caches the owning table cast to its typed class so the name property can reach
            /// nameColumn; the cast holds because only this table's NewRowFromBuilder creates these
            /// rows.
            /// </summary>
            internal AliasConfigRow(DataRowBuilder rb) : base(rb) {
                this.tableAliasConfig = ((AliasConfigDataTable)(this.Table));
            }
            
            public string name {
                get {
                    try {
                        return ((string)(this[this.tableAliasConfig.nameColumn]));
                    }
                    catch (InvalidCastException e) {
                        // With no name element the cell is DBNull, and the failed cast reaches the
                        // caller as StrongTypingException with the cast error as its inner
                        // exception.
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAliasConfig.nameColumn] = value;
                }
            }
        }
        
        [System.Diagnostics.DebuggerStepThrough()]
        public class AddressRow : DataRow {
            
            private AddressDataTable tableAddress;
            
            /// <summary>
            /// Same caching as the other row type: the typed table is how the address property
            /// finds addressColumn.
            /// </summary>
            internal AddressRow(DataRowBuilder rb) : base(rb) {
                this.tableAddress = ((AddressDataTable)(this.Table));
            }
            
            public string address {
                get {
                    try {
                        return ((string)(this[this.tableAddress.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        // An Address element without the qualified address attribute leaves DBNull
                        // here, so this getter throws rather than returning null.
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAddress.addressColumn] = value;
                }
            }
        }
    }
}
