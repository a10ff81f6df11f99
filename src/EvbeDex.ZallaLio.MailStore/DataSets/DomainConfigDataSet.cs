/*
 * Defines a typed DataSet of four tables with no keys or relations between them: DomainConfig, the
 * settings table with 24 columns all written as child elements, and three list tables,
 * ContentFilters, IPAccessList and SpamChecks. Each table builds its columns in InitClass, returns
 * typed rows through its New...Row method and the NewRowFromBuilder override, and accepts them
 * with Add...Row. Each typed row reads its cells through the column objects its table keeps, and a
 * getter turns a DBNull cell into StrongTypingException. DomainConfigRow offers Is...Null tests so
 * callers can check optional settings before reading them.
 */
namespace EvbeDex.ZallaLio.MailStore.DataSets {
    using System;
    using System.Data;
    
    
    /// <summary>
    /// domainConfig.xml: the domain's settings row and its content filters, IP access list and
    /// spam check weights.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.ToolboxItem(true)]
    public class DomainConfigDataSet : DataSet {
        
        /// <summary>
        /// Each of the four fields is set once by InitClass and handed out unchanged by the
        /// property with the same table name.
        /// </summary>
        private DomainConfigDataTable tableDomainConfig;
        private ContentFiltersDataTable tableContentFilters;
        private IPAccessListDataTable tableIPAccessList;
        private SpamChecksDataTable tableSpamChecks;
        
        public DomainConfigDataSet() {
            this.InitClass();
        }
        
        /// <summary>
        /// Returns the settings table; its rows are reached through the table's indexer, as in
        /// DomainConfig[0].
        /// </summary>
        public DomainConfigDataTable DomainConfig { get { return this.tableDomainConfig; } }
        public ContentFiltersDataTable ContentFilters { get { return this.tableContentFilters; } }
        public IPAccessListDataTable IPAccessList { get { return this.tableIPAccessList; } }
        public SpamChecksDataTable SpamChecks { get { return this.tableSpamChecks; } }
        
        private void InitClass() {
            this.DataSetName = "DomainConfigDataSet";
            this.Namespace = "http://tempuri.org/DomainConfigDataSet.xsd";
            // Fixes the culture used for string comparison and sorting in all four tables, instead
            // of following the culture of the thread that loads the file.
            this.Locale = new System.Globalization.CultureInfo("en-US");
            // Tables are added in the order DomainConfig, ContentFilters, IPAccessList,
            // SpamChecks, which fixes their positions in Tables from 0 to 3.
            this.tableDomainConfig = new DomainConfigDataTable();
            base.Tables.Add(this.tableDomainConfig);
            this.tableContentFilters = new ContentFiltersDataTable();
            base.Tables.Add(this.tableContentFilters);
            this.tableIPAccessList = new IPAccessListDataTable();
            base.Tables.Add(this.tableIPAccessList);
            this.tableSpamChecks = new SpamChecksDataTable();
            base.Tables.Add(this.tableSpamChecks);
        }
        
        /// <summary>
        /// Settings table whose name, DomainConfig, is also the XML element name of its rows; the
        /// indexer gives typed access to a row by position.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class DomainConfigDataTable : DataTable {
            
            /// <summary>
            /// One DataColumn field per setting; the internal ...Column properties below expose
            /// them so DomainConfigRow can index its cells by column object rather than by name.
            /// </summary>
            private DataColumn columnisEnabled;
            private DataColumn columnmaxMailboxSize;
            private DataColumn columnmaxMessages;
            private DataColumn columnmaxMessageSize;
            private DataColumn columnmaxRecipients;
            private DataColumn columnmaxSize;
            private DataColumn columnmaxAliases;
            private DataColumn columnmaxUsers;
            private DataColumn columnmaxLists;
            private DataColumn columnserverIP;
            private DataColumn columnsmtpPort;
            private DataColumn columnaltSmtpPort;
            private DataColumn columnpopPort;
            private DataColumn columnimapPort;
            private DataColumn columnmainDomainAdmin;
            private DataColumn columncatchAll;
            private DataColumn columnshowDomainAliasMenu;
            private DataColumn columnshowListMenu;
            private DataColumn columnshowSpamMenu;
            private DataColumn columnshowStatMenu;
            private DataColumn columnshowContentFilteringMenu;
            private DataColumn columnmaxDomainAliases;
            private DataColumn columnlistCommandAddress;
            private DataColumn columnisSmtpAuthenticationRequired;
            
            internal DomainConfigDataTable() : base("DomainConfig") {
                this.InitClass();
            }
            
            /// <summary>
            /// Internal, so only this assembly can pass them to IsNull or the row indexer;
            /// DomainConfigRow uses them for every read and write.
            /// </summary>
            internal DataColumn isEnabledColumn { get { return this.columnisEnabled; } }
            internal DataColumn maxMailboxSizeColumn { get { return this.columnmaxMailboxSize; } }
            internal DataColumn maxMessagesColumn { get { return this.columnmaxMessages; } }
            internal DataColumn maxMessageSizeColumn { get { return this.columnmaxMessageSize; } }
            internal DataColumn maxRecipientsColumn { get { return this.columnmaxRecipients; } }
            internal DataColumn maxSizeColumn { get { return this.columnmaxSize; } }
            internal DataColumn maxAliasesColumn { get { return this.columnmaxAliases; } }
            internal DataColumn maxUsersColumn { get { return this.columnmaxUsers; } }
            internal DataColumn maxListsColumn { get { return this.columnmaxLists; } }
            internal DataColumn serverIPColumn { get { return this.columnserverIP; } }
            internal DataColumn smtpPortColumn { get { return this.columnsmtpPort; } }
            internal DataColumn altSmtpPortColumn { get { return this.columnaltSmtpPort; } }
            internal DataColumn popPortColumn { get { return this.columnpopPort; } }
            internal DataColumn imapPortColumn { get { return this.columnimapPort; } }
            internal DataColumn mainDomainAdminColumn { get { return this.columnmainDomainAdmin; } }
            internal DataColumn catchAllColumn { get { return this.columncatchAll; } }
            internal DataColumn showDomainAliasMenuColumn { get { return this.columnshowDomainAliasMenu; } }
            internal DataColumn showListMenuColumn { get { return this.columnshowListMenu; } }
            internal DataColumn showSpamMenuColumn { get { return this.columnshowSpamMenu; } }
            internal DataColumn showStatMenuColumn { get { return this.columnshowStatMenu; } }
            internal DataColumn showContentFilteringMenuColumn { get { return this.columnshowContentFilteringMenu; } }
            internal DataColumn maxDomainAliasesColumn { get { return this.columnmaxDomainAliases; } }
            internal DataColumn listCommandAddressColumn { get { return this.columnlistCommandAddress; } }
            internal DataColumn isSmtpAuthenticationRequiredColumn { get { return this.columnisSmtpAuthenticationRequired; } }
            
            /// <summary>
            /// Indexes Rows directly, so DomainConfig[0] on a table that read no DomainConfig
            /// element throws IndexOutOfRangeException instead of returning null; the cast holds
            /// because every row this table creates comes from NewRowFromBuilder.
            /// </summary>
            public DomainConfigRow this[int index] { get { return ((DomainConfigRow)(this.Rows[index])); } }
            
            /// <summary>
            /// Nothing stops a second row from being added, and a reader that takes DomainConfig[0]
            /// then ignores the rest.
            /// </summary>
            public void AddDomainConfigRow(DomainConfigRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // No column has a default: Domain.Create sets only a few limits, and the columns
                // left DBNull are filled from DomainSettings.defaultSettings when the domain loads.
                this.columnisEnabled = new DataColumn("isEnabled", typeof(bool), null, System.Data.MappingType.Element);
                // Columns are added in this order, which sets their ordinals: isEnabled is column
                // 0 and isSmtpAuthenticationRequired is column 23.
                base.Columns.Add(this.columnisEnabled);
                // The int columns take whatever number is stored: no minimum, maximum or sign
                // check is declared here, so 0 or -1 is kept and read back as is.
                this.columnmaxMailboxSize = new DataColumn("maxMailboxSize", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxMailboxSize);
                this.columnmaxMessages = new DataColumn("maxMessages", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxMessages);
                this.columnmaxMessageSize = new DataColumn("maxMessageSize", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxMessageSize);
                this.columnmaxRecipients = new DataColumn("maxRecipients", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxRecipients);
                this.columnmaxSize = new DataColumn("maxSize", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxSize);
                this.columnmaxAliases = new DataColumn("maxAliases", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxAliases);
                this.columnmaxUsers = new DataColumn("maxUsers", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxUsers);
                this.columnmaxLists = new DataColumn("maxLists", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxLists);
                // serverIP is held as plain text; nothing here parses or checks it as an address.
                this.columnserverIP = new DataColumn("serverIP", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnserverIP);
                // The four port columns are plain ints with no range limit, so a value such as
                // 70000 is stored and returned unchanged.
                this.columnsmtpPort = new DataColumn("smtpPort", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsmtpPort);
                this.columnaltSmtpPort = new DataColumn("altSmtpPort", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaltSmtpPort);
                this.columnpopPort = new DataColumn("popPort", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpopPort);
                this.columnimapPort = new DataColumn("imapPort", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnimapPort);
                // mainDomainAdmin and catchAll are free strings; no relation ties them to a user
                // or address in another table.
                this.columnmainDomainAdmin = new DataColumn("mainDomainAdmin", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmainDomainAdmin);
                this.columncatchAll = new DataColumn("catchAll", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columncatchAll);
                // The five show...Menu columns are bools, so their XML text is read as an XML
                // boolean when the file is loaded.
                this.columnshowDomainAliasMenu = new DataColumn("showDomainAliasMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnshowDomainAliasMenu);
                this.columnshowListMenu = new DataColumn("showListMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnshowListMenu);
                this.columnshowSpamMenu = new DataColumn("showSpamMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnshowSpamMenu);
                this.columnshowStatMenu = new DataColumn("showStatMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnshowStatMenu);
                this.columnshowContentFilteringMenu = new DataColumn("showContentFilteringMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnshowContentFilteringMenu);
                this.columnmaxDomainAliases = new DataColumn("maxDomainAliases", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxDomainAliases);
                // listCommandAddress is a string with no format check here.
                this.columnlistCommandAddress = new DataColumn("listCommandAddress", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnlistCommandAddress);
                // Added last, so it is the last child element of each DomainConfig element when
                // the row is written.
                this.columnisSmtpAuthenticationRequired = new DataColumn("isSmtpAuthenticationRequired", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnisSmtpAuthenticationRequired);
            }
            
            /// <summary>
            /// The new row is detached and each of its 24 cells is DBNull until assigned; set what
            /// is needed, then pass the row to AddDomainConfigRow.
            /// </summary>
            public DomainConfigRow NewDomainConfigRow() {
                return ((DomainConfigRow)(this.NewRow()));
            }
            
            /// <summary>
            /// NewRow and ReadXml both create rows through this override, which is why every row in
            /// the table can be cast to DomainConfigRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new DomainConfigRow(builder);
            }
            
            /// <summary>
            /// Tells DataTable which row class to use when it builds row arrays, so the arrays it
            /// returns hold DomainConfigRow objects.
            /// </summary>
            protected override Type GetRowType() {
                return typeof(DomainConfigRow);
            }
        }
        
        /// <summary>
        /// Holds any number of filter rows; with no key, duplicate filters are kept side by side
        /// and read in the order they were added.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ContentFiltersDataTable : DataTable {
            
            /// <summary>
            /// Six columns, one per filter property; threshold is the only int and the rest are
            /// strings.
            /// </summary>
            private DataColumn columnaction;
            private DataColumn columntype;
            private DataColumn columnfield;
            private DataColumn columnsearchString;
            private DataColumn columnthreshold;
            private DataColumn columnactionArgument;
            
            internal ContentFiltersDataTable() : base("ContentFilters") {
                this.InitClass();
            }
            
            internal DataColumn actionColumn { get { return this.columnaction; } }
            internal DataColumn typeColumn { get { return this.columntype; } }
            internal DataColumn fieldColumn { get { return this.columnfield; } }
            internal DataColumn searchStringColumn { get { return this.columnsearchString; } }
            internal DataColumn thresholdColumn { get { return this.columnthreshold; } }
            internal DataColumn actionArgumentColumn { get { return this.columnactionArgument; } }
            
            /// <summary>
            /// Appends to the end, so rows keep the order they were added or read in; Rows.Add
            /// throws for a row already in a table.
            /// </summary>
            public void AddContentFiltersRow(ContentFiltersRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // None of the string columns restricts its allowed values, so any action, type or
                // field text is stored.
                this.columnaction = new DataColumn("action", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaction);
                this.columntype = new DataColumn("type", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntype);
                this.columnfield = new DataColumn("field", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnfield);
                this.columnsearchString = new DataColumn("searchString", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsearchString);
                // threshold is the one numeric column; like the others it is DBNull when the file
                // omits it.
                this.columnthreshold = new DataColumn("threshold", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnthreshold);
                this.columnactionArgument = new DataColumn("actionArgument", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnactionArgument);
            }
            
            /// <summary>
            /// Returns a detached row that joins the table only through AddContentFiltersRow.
            /// </summary>
            public ContentFiltersRow NewContentFiltersRow() {
                return ((ContentFiltersRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Lets NewRow and ReadXml produce ContentFiltersRow objects.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new ContentFiltersRow(builder);
            }
            
            /// <summary>
            /// Lets DataTable build row arrays typed as ContentFiltersRow.
            /// </summary>
            protected override Type GetRowType() {
                return typeof(ContentFiltersRow);
            }
        }
        
        /// <summary>
        /// Each row pairs an address with a type, both strings and both child elements; the table
        /// adds no check that address is an IP or that type takes particular values.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class IPAccessListDataTable : DataTable {
            
            /// <summary>
            /// Two string columns, address and type, written as child elements of each IPAccessList
            /// element.
            /// </summary>
            private DataColumn columnaddress;
            private DataColumn columntype;
            
            internal IPAccessListDataTable() : base("IPAccessList") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            internal DataColumn typeColumn { get { return this.columntype; } }
            
            /// <summary>
            /// Appends in order; duplicates are kept because the table declares no key or unique
            /// constraint.
            /// </summary>
            public void AddIPAccessListRow(IPAccessListRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaddress);
                this.columntype = new DataColumn("type", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntype);
            }
            
            /// <summary>
            /// Detached until AddIPAccessListRow, so setting its values alone does not change the
            /// access list.
            /// </summary>
            public IPAccessListRow NewIPAccessListRow() {
                return ((IPAccessListRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new IPAccessListRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(IPAccessListRow);
            }
        }
        
        /// <summary>
        /// Each row gives one check name and its int weight; with no key on name, a repeated name
        /// gives two rows and a reader sees both.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SpamChecksDataTable : DataTable {
            
            /// <summary>
            /// name and weight for one spam check, both mapped to child elements of a SpamChecks
            /// element.
            /// </summary>
            private DataColumn columnname;
            private DataColumn columnweight;
            
            internal SpamChecksDataTable() : base("SpamChecks") {
                this.InitClass();
            }
            
            internal DataColumn nameColumn { get { return this.columnname; } }
            internal DataColumn weightColumn { get { return this.columnweight; } }
            
            /// <summary>
            /// Appends; the row must be one made by NewSpamChecksRow and not yet added to a table.
            /// </summary>
            public void AddSpamChecksRow(SpamChecksRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                this.columnname = new DataColumn("name", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnname);
                // weight has no range limit, so negative and zero weights are stored as given.
                this.columnweight = new DataColumn("weight", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnweight);
            }
            
            public SpamChecksRow NewSpamChecksRow() {
                return ((SpamChecksRow)(this.NewRow()));
            }
            
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new SpamChecksRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(SpamChecksRow);
            }
        }
        
        /// <summary>
        /// Reads and writes the settings cells through its table's column objects; every getter
        /// throws StrongTypingException on DBNull and every setter stores the value with no check
        /// beyond the column type.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class DomainConfigRow : DataRow {
            
            private DomainConfigDataTable tableDomainConfig;
            
            /// <summary>
            /// The cast holds because only this table's NewRowFromBuilder creates these rows; the
            /// cached table is how the properties reach the column objects.
            /// </summary>
            internal DomainConfigRow(DataRowBuilder rb) : base(rb) {
                this.tableDomainConfig = ((DomainConfigDataTable)(this.Table));
            }
            
            /// <summary>
            /// Worked case: a file with &lt;isEnabled&gt;true&lt;/isEnabled&gt; yields true; with
            /// no isEnabled element the cell is DBNull, the bool unbox throws InvalidCastException,
            /// and the caller receives StrongTypingException with it as InnerException.
            /// </summary>
            public bool isEnabled {
                get {
                    try {
                        return ((bool)(this[this.tableDomainConfig.isEnabledColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                // Assigning writes into the row at once; on an unchanged row already in the table
                // this sets RowState to Modified until AcceptChanges.
                set {
                    this[this.tableDomainConfig.isEnabledColumn] = value;
                }
            }
            
            /// <summary>
            /// Same pattern as isEnabled with an int:
            /// &lt;maxMailboxSize&gt;100&lt;/maxMailboxSize&gt; returns 100 and an absent element
            /// throws, so test IsmaxMailboxSizeNull first when the value may be absent.
            /// </summary>
            public int maxMailboxSize {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.maxMailboxSizeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.maxMailboxSizeColumn] = value;
                }
            }
            
            /// <summary>
            /// Like every int getter here, a present value such as 500 comes back as 500 and an
            /// absent one throws; IsmaxMessagesNull tells the two apart.
            /// </summary>
            public int maxMessages {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.maxMessagesColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.maxMessagesColumn] = value;
                }
            }
            
            /// <summary>
            /// Stored as a bare int; the column carries no unit, so the number written is the
            /// number returned.
            /// </summary>
            public int maxMessageSize {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.maxMessageSizeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.maxMessageSizeColumn] = value;
                }
            }
            
            /// <summary>
            /// No range is enforced: assigning 0 stores 0, which IsmaxRecipientsNull reports as not
            /// null, so 0 and absent are different states.
            /// </summary>
            public int maxRecipients {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.maxRecipientsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.maxRecipientsColumn] = value;
                }
            }
            
            /// <summary>
            /// Separate from maxMailboxSize and maxMessageSize: each has its own cell and its own
            /// Is...Null test, and setting one leaves the others DBNull on a new row.
            /// </summary>
            public int maxSize {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.maxSizeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.maxSizeColumn] = value;
                }
            }
            
            /// <summary>
            /// Distinct from maxDomainAliases further down; both are ints and neither is derived
            /// from the other in this row.
            /// </summary>
            public int maxAliases {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.maxAliasesColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.maxAliasesColumn] = value;
                }
            }
            
            /// <summary>
            /// Worked case: &lt;maxUsers&gt;50&lt;/maxUsers&gt; reads back as 50; if the element is
            /// absent, IsmaxUsersNull returns true and this getter throws StrongTypingException.
            /// </summary>
            public int maxUsers {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.maxUsersColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.maxUsersColumn] = value;
                }
            }
            
            /// <summary>
            /// No relation links this limit to any other table, and nothing here counts rows
            /// against it.
            /// </summary>
            public int maxLists {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.maxListsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.maxListsColumn] = value;
                }
            }
            
            /// <summary>
            /// Returns the stored text unparsed; a caller converting it to an address must handle
            /// text that is not one.
            /// </summary>
            public string serverIP {
                get {
                    try {
                        return ((string)(this[this.tableDomainConfig.serverIPColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.serverIPColumn] = value;
                }
            }
            
            /// <summary>
            /// Example: smtpPort = 25 stores 25 and reading back gives 25, while on a new row the
            /// altSmtpPort, popPort and imapPort cells stay DBNull until set.
            /// </summary>
            public int smtpPort {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.smtpPortColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.smtpPortColumn] = value;
                }
            }
            
            /// <summary>
            /// An independent cell from smtpPort: setting one neither sets nor checks the other, so
            /// the two may hold the same number.
            /// </summary>
            public int altSmtpPort {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.altSmtpPortColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.altSmtpPortColumn] = value;
                }
            }
            
            /// <summary>
            /// Plain int; a negative value is stored and returned as is, since the column sets no
            /// bounds.
            /// </summary>
            public int popPort {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.popPortColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.popPortColumn] = value;
                }
            }
            
            /// <summary>
            /// Like the other ports, DBNull on a new row until assigned, so IsimapPortNull returns
            /// true until then.
            /// </summary>
            public int imapPort {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.imapPortColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.imapPortColumn] = value;
                }
            }
            
            /// <summary>
            /// Returned as stored; nothing here checks that it names an existing user.
            /// </summary>
            public string mainDomainAdmin {
                get {
                    try {
                        return ((string)(this[this.tableDomainConfig.mainDomainAdminColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.mainDomainAdminColumn] = value;
                }
            }
            
            /// <summary>
            /// A row with no catchAll element throws here, so test IscatchAllNull first.
            /// </summary>
            public string catchAll {
                get {
                    try {
                        return ((string)(this[this.tableDomainConfig.catchAllColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.catchAllColumn] = value;
                }
            }
            
            /// <summary>
            /// The five show...Menu flags are independent bools; setting one leaves the other four
            /// unchanged.
            /// </summary>
            public bool showDomainAliasMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainConfig.showDomainAliasMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.showDomainAliasMenuColumn] = value;
                }
            }
            
            /// <summary>
            /// DBNull, not false, is what an absent element gives, so a false returned here always
            /// means false was stored.
            /// </summary>
            public bool showListMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainConfig.showListMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.showListMenuColumn] = value;
                }
            }
            
            /// <summary>
            /// The bool setter cannot store DBNull; to clear the cell a caller writes DBNull.Value
            /// through the row indexer.
            /// </summary>
            public bool showSpamMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainConfig.showSpamMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.showSpamMenuColumn] = value;
                }
            }
            
            /// <summary>
            /// DBNull on a new row, so IsshowStatMenuNull is true until a value is assigned or read
            /// from the file.
            /// </summary>
            public bool showStatMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainConfig.showStatMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.showStatMenuColumn] = value;
                }
            }
            
            public bool showContentFilteringMenu {
                get {
                    try {
                        return ((bool)(this[this.tableDomainConfig.showContentFilteringMenuColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.showContentFilteringMenuColumn] = value;
                }
            }
            
            /// <summary>
            /// Declared after the show...Menu columns, so its element follows them when the row is
            /// written.
            /// </summary>
            public int maxDomainAliases {
                get {
                    try {
                        return ((int)(this[this.tableDomainConfig.maxDomainAliasesColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.maxDomainAliasesColumn] = value;
                }
            }
            
            /// <summary>
            /// A string with no format check; DBNull when absent, so IslistCommandAddressNull
            /// guards the read.
            /// </summary>
            public string listCommandAddress {
                get {
                    try {
                        return ((string)(this[this.tableDomainConfig.listCommandAddressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDomainConfig.listCommandAddressColumn] = value;
                }
            }
            
            /// <summary>
            /// Has no null test: on DBNull the getter throws, and the Domain constructor keeps its
            /// default for a missing value by catching that.
            /// </summary>
            public bool isSmtpAuthenticationRequired {
                get {
                    try {
                        return ((bool)(this[this.tableDomainConfig.isSmtpAuthenticationRequiredColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                // Like the other setters it writes a bool, so once assigned the getter stops
                // throwing for this row.
                set {
                    this[this.tableDomainConfig.isSmtpAuthenticationRequiredColumn] = value;
                }
            }
            
            /// <summary>
            /// Each Is...Null test calls IsNull on the column and never casts, so it does not throw
            /// on DBNull; call it before the matching getter to avoid the exception.
            /// </summary>
            public bool IsisEnabledNull() { return this.IsNull(this.tableDomainConfig.isEnabledColumn); }
            public bool IsmaxMailboxSizeNull() { return this.IsNull(this.tableDomainConfig.maxMailboxSizeColumn); }
            public bool IsmaxMessagesNull() { return this.IsNull(this.tableDomainConfig.maxMessagesColumn); }
            public bool IsmaxMessageSizeNull() { return this.IsNull(this.tableDomainConfig.maxMessageSizeColumn); }
            public bool IsmaxRecipientsNull() { return this.IsNull(this.tableDomainConfig.maxRecipientsColumn); }
            public bool IsmaxSizeNull() { return this.IsNull(this.tableDomainConfig.maxSizeColumn); }
            public bool IsmaxAliasesNull() { return this.IsNull(this.tableDomainConfig.maxAliasesColumn); }
            public bool IsmaxUsersNull() { return this.IsNull(this.tableDomainConfig.maxUsersColumn); }
            public bool IsmaxListsNull() { return this.IsNull(this.tableDomainConfig.maxListsColumn); }
            public bool IsserverIPNull() { return this.IsNull(this.tableDomainConfig.serverIPColumn); }
            /// <summary>
            /// IssmtpPortNull returns true only for DBNull; a stored 0 counts as a value.
            /// </summary>
            public bool IssmtpPortNull() { return this.IsNull(this.tableDomainConfig.smtpPortColumn); }
            public bool IsaltSmtpPortNull() { return this.IsNull(this.tableDomainConfig.altSmtpPortColumn); }
            public bool IspopPortNull() { return this.IsNull(this.tableDomainConfig.popPortColumn); }
            public bool IsimapPortNull() { return this.IsNull(this.tableDomainConfig.imapPortColumn); }
            public bool IsmainDomainAdminNull() { return this.IsNull(this.tableDomainConfig.mainDomainAdminColumn); }
            public bool IscatchAllNull() { return this.IsNull(this.tableDomainConfig.catchAllColumn); }
            public bool IsshowDomainAliasMenuNull() { return this.IsNull(this.tableDomainConfig.showDomainAliasMenuColumn); }
            public bool IsshowListMenuNull() { return this.IsNull(this.tableDomainConfig.showListMenuColumn); }
            public bool IsshowSpamMenuNull() { return this.IsNull(this.tableDomainConfig.showSpamMenuColumn); }
            public bool IsshowStatMenuNull() { return this.IsNull(this.tableDomainConfig.showStatMenuColumn); }
            public bool IsshowContentFilteringMenuNull() { return this.IsNull(this.tableDomainConfig.showContentFilteringMenuColumn); }
            public bool IsmaxDomainAliasesNull() { return this.IsNull(this.tableDomainConfig.maxDomainAliasesColumn); }
            /// <summary>
            /// Worked case: a row built by NewDomainConfigRow and given only listCommandAddress
            /// answers false here and true for the 22 other tests.
            /// </summary>
            public bool IslistCommandAddressNull() { return this.IsNull(this.tableDomainConfig.listCommandAddressColumn); }
        }
        
        /// <summary>
        /// Typed access to one filter; every getter throws StrongTypingException when its cell is
        /// DBNull, and this class has no Is...Null tests, so callers use IsNull with the column
        /// name for optional fields.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ContentFiltersRow : DataRow {
            
            private ContentFiltersDataTable tableContentFilters;
            
            internal ContentFiltersRow(DataRowBuilder rb) : base(rb) {
                this.tableContentFilters = ((ContentFiltersDataTable)(this.Table));
            }
            
            /// <summary>
            /// Returned as stored; the row keeps no list of allowed actions.
            /// </summary>
            public string action {
                get {
                    try {
                        return ((string)(this[this.tableContentFilters.actionColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableContentFilters.actionColumn] = value;
                }
            }
            
            public string type {
                get {
                    try {
                        return ((string)(this[this.tableContentFilters.typeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableContentFilters.typeColumn] = value;
                }
            }
            
            /// <summary>
            /// Returned exactly as stored, without trimming or case change.
            /// </summary>
            public string field {
                get {
                    try {
                        return ((string)(this[this.tableContentFilters.fieldColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableContentFilters.fieldColumn] = value;
                }
            }
            
            /// <summary>
            /// Plain text; this row does no matching of it against a message.
            /// </summary>
            public string searchString {
                get {
                    try {
                        return ((string)(this[this.tableContentFilters.searchStringColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableContentFilters.searchStringColumn] = value;
                }
            }
            
            /// <summary>
            /// Example: &lt;threshold&gt;5&lt;/threshold&gt; reads back as 5, while a filter row
            /// without a threshold element throws here.
            /// </summary>
            public int threshold {
                get {
                    try {
                        return ((int)(this[this.tableContentFilters.thresholdColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableContentFilters.thresholdColumn] = value;
                }
            }
            
            /// <summary>
            /// If the file omits it the cell is DBNull and this getter throws, so test
            /// IsNull("actionArgument") first.
            /// </summary>
            public string actionArgument {
                get {
                    try {
                        return ((string)(this[this.tableContentFilters.actionArgumentColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableContentFilters.actionArgumentColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Both getters throw StrongTypingException when the file left the value out; the setters
        /// store text as given.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class IPAccessListRow : DataRow {
            
            private IPAccessListDataTable tableIPAccessList;
            
            internal IPAccessListRow(DataRowBuilder rb) : base(rb) {
                this.tableIPAccessList = ((IPAccessListDataTable)(this.Table));
            }
            
            /// <summary>
            /// Returned as the stored text; converting it to an IP address, and handling text that
            /// is not one, is up to the caller.
            /// </summary>
            public string address {
                get {
                    try {
                        return ((string)(this[this.tableIPAccessList.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPAccessList.addressColumn] = value;
                }
            }
            
            /// <summary>
            /// Returned as stored; the table does not limit it to particular words.
            /// </summary>
            public string type {
                get {
                    try {
                        return ((string)(this[this.tableIPAccessList.typeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableIPAccessList.typeColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// One check with its weight; the same DBNull rule applies to both properties.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class SpamChecksRow : DataRow {
            
            private SpamChecksDataTable tableSpamChecks;
            
            internal SpamChecksRow(DataRowBuilder rb) : base(rb) {
                this.tableSpamChecks = ((SpamChecksDataTable)(this.Table));
            }
            
            /// <summary>
            /// Nothing ties a name to a known check, so an unknown name is stored and returned like
            /// any other.
            /// </summary>
            public string name {
                get {
                    try {
                        return ((string)(this[this.tableSpamChecks.nameColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableSpamChecks.nameColumn] = value;
                }
            }
            
            /// <summary>
            /// Example: &lt;weight&gt;-3&lt;/weight&gt; returns -3, since nothing limits sign or
            /// range.
            /// </summary>
            public int weight {
                get {
                    try {
                        return ((int)(this[this.tableSpamChecks.weightColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableSpamChecks.weightColumn] = value;
                }
            }
        }
    }
}
