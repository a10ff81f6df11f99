/*
 * Defines a typed DataSet with two tables: Domain, whose name and directory columns map to
 * attributes, and Alias, whose name and domain columns map to child elements. DataSet.ReadXml and
 * WriteXml use this schema directly. The constructor builds both tables and adds them to Tables.
 * Each table's NewRowFromBuilder override makes NewRow hand back the matching typed row. That
 * row's constructor caches its owning table so the string properties can index cells by column
 * object. No relation or key ties an Alias row's domain to any Domain row, so nothing checks that
 * the domain exists.
 */
namespace EvbeDex.ZallaLio.MailStore.DataSets {
    using System;
    using System.Data;
    
    
    /// <summary>
    /// domainList.xml: one Domain row per hosted domain and one Alias row per domain alias.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.ToolboxItem(true)]
    public class DomainsDataSet : DataSet {
        
        /// <summary>
        /// Each field is set once by InitClass and returned by the Domain and Alias properties.
        /// They are the same objects that sit in Tables, so rows reached through either route are
        /// shared.
        /// </summary>
        private DomainDataTable tableDomain;
        private AliasDataTable tableAlias;
        
        /// <summary>
        /// The schema is built at construction, so a new instance is ready for ReadXml or for new
        /// rows without further setup.
        /// </summary>
        public DomainsDataSet() {
            this.InitClass();
        }
        
        public DomainDataTable Domain { get { return this.tableDomain; } }
        public AliasDataTable Alias { get { return this.tableAlias; } }
        
        /// <summary>
        /// DataSetName and Namespace give the root element name and the XML namespace used when the
        /// set is read or written as XML. Locale governs string comparison and sorting in the
        /// tables. Domain is added first and Alias second, so they sit at Tables[0] and Tables[1].
        /// </summary>
        private void InitClass() {
            this.DataSetName = "DomainsDataSet";
            this.Namespace = "http://tempuri.org/DomainsDataSet.xsd";
            this.Locale = new System.Globalization.CultureInfo("en-US");
            this.tableDomain = new DomainDataTable();
            base.Tables.Add(this.tableDomain);
            this.tableAlias = new AliasDataTable();
            base.Tables.Add(this.tableAlias);
        }
        
        /// <summary>
        /// Rows of this table are DomainRow objects. Implementing IEnumerable lets callers foreach
        /// over the table itself, each item being one row that can be cast to DomainRow.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class DomainDataTable : DataTable, System.Collections.IEnumerable {
            
            private DataColumn columnname;
            private DataColumn columndirectory;
            
            /// <summary>
            /// The name passed to the base constructor is both the table name and the element name
            /// of each row in the XML.
            /// </summary>
            internal DomainDataTable() : base("Domain") {
                this.InitClass();
            }
            
            internal DataColumn nameColumn { get { return this.columnname; } }
            internal DataColumn directoryColumn { get { return this.columndirectory; } }
            
            /// <summary>
            /// Rows.Add throws if the row already belongs to a table. The table has no key, so two
            /// rows with the same name are both accepted.
            /// </summary>
            public void AddDomainRow(DomainRow row) {
                this.Rows.Add(row);
            }
            
            public System.Collections.IEnumerator GetEnumerator() {
                return this.Rows.GetEnumerator();
            }
            
            private void InitClass() {
                // Attributes are unqualified unless a namespace is given, so the DataSet namespace
                // is set on both to read and write d2p1:name and d2p1:directory.
                this.columnname = new DataColumn("name", typeof(string), null, System.Data.MappingType.Attribute);
                base.Columns.Add(this.columnname);
                this.columndirectory = new DataColumn("directory", typeof(string), null, System.Data.MappingType.Attribute);
                base.Columns.Add(this.columndirectory);
                this.columnname.Namespace = "http://tempuri.org/DomainsDataSet.xsd";
                this.columndirectory.Namespace = "http://tempuri.org/DomainsDataSet.xsd";
            }
            
            /// <summary>
            /// NewRow creates the row through NewRowFromBuilder, so this cast holds. The row is
            /// detached, with DBNull in both columns, until its values are set and it is passed to
            /// AddDomainRow.
            /// </summary>
            public DomainRow NewDomainRow() {
                return ((DomainRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new DomainRow(builder);
            }
            
            /// <summary>
            /// Tells DataTable which row type to use when it builds typed row arrays.
            /// </summary>
            protected override Type GetRowType() {
                return typeof(DomainRow);
            }
            
            /// <summary>
            /// Rows.Remove takes the row out at once instead of marking it Deleted, so
            /// RejectChanges cannot bring it back.
            /// </summary>
            public void RemoveDomainRow(DomainRow row) {
                this.Rows.Remove(row);
            }
        }
        
        /// <summary>
        /// Alias rows keep the alias name and its domain as child elements. Unlike DomainDataTable
        /// this class does not implement IEnumerable, so callers iterate Rows.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class AliasDataTable : DataTable {
            
            private DataColumn columnname;
            private DataColumn columndomain;
            
            internal AliasDataTable() : base("Alias") {
                this.InitClass();
            }
            
            internal DataColumn nameColumn { get { return this.columnname; } }
            internal DataColumn domainColumn { get { return this.columndomain; } }
            
            public void AddAliasRow(AliasRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// With Element mapping and no column namespace, name and domain are written as child
            /// elements of each Alias element in the table's namespace.
            /// </summary>
            private void InitClass() {
                this.columnname = new DataColumn("name", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnname);
                this.columndomain = new DataColumn("domain", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndomain);
            }
            
            public AliasRow NewAliasRow() {
                return ((AliasRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new AliasRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(AliasRow);
            }
            
            public void RemoveAliasRow(AliasRow row) {
                this.Rows.Remove(row);
            }
        }
        
        [System.Diagnostics.DebuggerStepThrough()]
        public class DomainRow : DataRow {
            
            private DomainDataTable tableDomain;
            
            /// <summary>
            /// Only the table's NewRowFromBuilder calls this constructor, so Table is always a
            /// DomainDataTable and the cast holds. Caching it avoids a cast on every property
            /// access.
            /// </summary>
            internal DomainRow(DataRowBuilder rb) : base(rb) {
                this.tableDomain = ((DomainDataTable)(this.Table));
            }
            
            /// <summary>
            /// A DBNull cell fails the string cast with InvalidCastException, which the getter
            /// rethrows as StrongTypingException. For example, reading name on a fresh NewDomainRow
            /// throws. The setter writes straight through the row indexer.
            /// </summary>
            public string name {
                get {
                    try {
                        return ((string)(this[this.tableDomain.nameColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomain.nameColumn] = value;
                }
            }
            
            public string directory {
                get {
                    try {
                        return ((string)(this[this.tableDomain.directoryColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomain.directoryColumn] = value;
                }
            }
        }
        
        [System.Diagnostics.DebuggerStepThrough()]
        public class AliasRow : DataRow {
            
            private AliasDataTable tableAlias;
            
            internal AliasRow(DataRowBuilder rb) : base(rb) {
                this.tableAlias = ((AliasDataTable)(this.Table));
            }
            
            /// <summary>
            /// Same pattern as DomainRow: reading name or domain while the cell is DBNull throws
            /// StrongTypingException rather than returning null.
            /// </summary>
            public string name {
                get {
                    try {
                        return ((string)(this[this.tableAlias.nameColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAlias.nameColumn] = value;
                }
            }
            
            public string domain {
                get {
                    try {
                        return ((string)(this[this.tableAlias.domainColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAlias.domainColumn] = value;
                }
            }
        }
    }
}
