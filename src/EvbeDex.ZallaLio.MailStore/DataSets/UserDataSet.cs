/*
 * Defines a strongly typed ADO.NET DataSet with five tables (UserConfig, ForwardList,
 * AutoResponders, UserSettings and ContentFilters) whose rows can be written to and read from XML
 * through the methods DataSet inherits. The constructor runs InitClass, which creates each table
 * and adds it to Tables. Each table's constructor runs its own InitClass to build its columns.
 * Each typed row caches its table so its properties can index by the stored DataColumn objects.
 * Callers make a row with a table's New...Row method, fill it through the typed properties and
 * attach it with the matching Add...Row method. Reading a DBNull column through a typed property
 * throws StrongTypingException, so callers use the Is...Null methods where they exist or set the
 * column first.
 */
namespace EvbeDex.ZallaLio.MailStore.DataSets {
    using System;
    using System.Data;
    
    
    /// <summary>
    /// userConfig.xml in a user directory: the tables the converter's ZallaLioXmlWriter writes, plus the
    /// user's content filters.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.ToolboxItem(true)]
    public class UserDataSet : DataSet {
        
        /// <summary>
        /// Each table field is assigned once in InitClass and is the same instance stored in
        /// base.Tables, so a row added through the property and one found through Tables belong to
        /// one table.
        /// </summary>
        private UserConfigDataTable tableUserConfig;
        private ForwardListDataTable tableForwardList;
        private AutoRespondersDataTable tableAutoResponders;
        private UserSettingsDataTable tableUserSettings;
        private ContentFiltersDataTable tableContentFilters;
        
        /// <summary>
        /// When InitClass returns, all five tables exist with their columns. No relations or
        /// constraints are added between them, so rows in different tables are not linked and can
        /// be filled in any order.
        /// </summary>
        public UserDataSet() {
            this.InitClass();
        }
        
        /// <summary>
        /// These read-only properties return the fields set in InitClass, so they are non-null on
        /// any constructed instance and a table cannot be replaced with another object.
        /// </summary>
        public UserConfigDataTable UserConfig { get { return this.tableUserConfig; } }
        public ForwardListDataTable ForwardList { get { return this.tableForwardList; } }
        public AutoRespondersDataTable AutoResponders { get { return this.tableAutoResponders; } }
        public UserSettingsDataTable UserSettings { get { return this.tableUserSettings; } }
        public ContentFiltersDataTable ContentFilters { get { return this.tableContentFilters; } }
        
        private void InitClass() {
            // DataSetName becomes the root element name when the set is written as XML, and
            // Namespace becomes the XML namespace of that root and of the schema. Changing either
            // changes the XML this set produces and expects to read.
            this.DataSetName = "UserDataSet";
            this.Namespace = "http://tempuri.org/UserDataSet.xsd";
            // A fixed culture makes culture-sensitive work on the set, such as string comparison
            // in Select expressions and sorting, behave the same whatever the current thread
            // culture. The tables added below set no locale of their own, so they take this one.
            this.Locale = new System.Globalization.CultureInfo("en-US");
            this.tableUserConfig = new UserConfigDataTable();
            // Tables are added in this order, which fixes their index in Tables: UserConfig at 0
            // through ContentFilters at 4. Code that reaches a table by index rather than by
            // property depends on this order.
            base.Tables.Add(this.tableUserConfig);
            this.tableForwardList = new ForwardListDataTable();
            base.Tables.Add(this.tableForwardList);
            this.tableAutoResponders = new AutoRespondersDataTable();
            base.Tables.Add(this.tableAutoResponders);
            this.tableUserSettings = new UserSettingsDataTable();
            base.Tables.Add(this.tableUserSettings);
            this.tableContentFilters = new ContentFiltersDataTable();
            base.Tables.Add(this.tableContentFilters);
        }
        
        /// <summary>
        /// The user's names, the encoded password, the security level text and the mailbox limit.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class UserConfigDataTable : DataTable {
            
            /// <summary>
            /// Column objects are created once in InitClass and exposed through the internal
            /// ...Column properties. UserConfigRow indexes by these references rather than by
            /// column name, so a renamed column still matches the row's properties.
            /// </summary>
            private DataColumn columnfirstName;
            private DataColumn columnlastName;
            private DataColumn columnuserName;
            private DataColumn columnpassword;
            private DataColumn columnsecurityLevel;
            private DataColumn columnmaxMailboxSize;
            private DataColumn columnlockPassword;
            
            /// <summary>
            /// The internal constructor passes the table name, which is the XML element name for
            /// each row. Only code in this assembly, such as UserDataSet.InitClass, can create the
            /// table.
            /// </summary>
            internal UserConfigDataTable() : base("UserConfig") {
                this.InitClass();
            }
            
            internal DataColumn firstNameColumn { get { return this.columnfirstName; } }
            internal DataColumn lastNameColumn { get { return this.columnlastName; } }
            internal DataColumn userNameColumn { get { return this.columnuserName; } }
            internal DataColumn passwordColumn { get { return this.columnpassword; } }
            internal DataColumn securityLevelColumn { get { return this.columnsecurityLevel; } }
            internal DataColumn maxMailboxSizeColumn { get { return this.columnmaxMailboxSize; } }
            internal DataColumn lockPasswordColumn { get { return this.columnlockPassword; } }
            
            /// <summary>
            /// Casts the row at the given position. The cast holds for rows this table creates,
            /// because NewRowFromBuilder below returns UserConfigRow. An index outside 0 to
            /// Rows.Count - 1 throws from the Rows collection.
            /// </summary>
            public UserConfigRow this[int index] {
                get {
                    return ((UserConfigRow)(this.Rows[index]));
                }
            }
            
            /// <summary>
            /// Attaches a row created by NewUserConfigRow. Rows.Add throws if the row already
            /// belongs to this or another table. Nothing limits the table to one row, so a reader
            /// using this[0] sees the first row added.
            /// </summary>
            public void AddUserConfigRow(UserConfigRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // MappingType.Element writes each value as a child element of the row element,
                // named after the column, and a DBNull value writes no element. No default value
                // or AllowDBNull setting is given, so a new row holds DBNull in all seven columns
                // until they are set.
                this.columnfirstName = new DataColumn("firstName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnfirstName);
                this.columnlastName = new DataColumn("lastName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastName);
                this.columnuserName = new DataColumn("userName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnuserName);
                this.columnpassword = new DataColumn("password", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpassword);
                this.columnsecurityLevel = new DataColumn("securityLevel", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsecurityLevel);
                // maxMailboxSize and lockPassword are typed int and bool, so their element text
                // has to parse as those types when a file is read into this table.
                this.columnmaxMailboxSize = new DataColumn("maxMailboxSize", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxMailboxSize);
                this.columnlockPassword = new DataColumn("lockPassword", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnlockPassword);
            }
            
            /// <summary>
            /// NewRow goes through NewRowFromBuilder below, which is why the cast to UserConfigRow
            /// holds. The returned row is detached and stays out of Rows until AddUserConfigRow.
            /// </summary>
            public UserConfigRow NewUserConfigRow() {
                return ((UserConfigRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Overriding this hook makes every row the table builds a UserConfigRow, including
            /// rows created while XML is read into the set.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new UserConfigRow(builder);
            }
            
            /// <summary>
            /// DataTable uses this type to build row arrays, so arrays returned by calls such as
            /// Select can be cast to UserConfigRow[].
            /// </summary>
            protected override Type GetRowType() {
                return typeof(UserConfigRow);
            }
        }
        
        /// <summary>
        /// One row per address mail is forwarded to.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ForwardListDataTable : DataTable {
            
            /// <summary>
            /// The single column means each row holds one forwarding address. No unique constraint
            /// is set, so duplicate addresses are kept as separate rows and are written out twice.
            /// </summary>
            private DataColumn columnaddress;
            
            /// <summary>
            /// The table name ForwardList names each row's XML element, and each row element has
            /// one address child.
            /// </summary>
            internal ForwardListDataTable() : base("ForwardList") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            
            /// <summary>
            /// This table has no typed indexer, unlike UserConfig, AutoResponders and UserSettings,
            /// so callers read rows from Rows and cast each one to ForwardListRow.
            /// </summary>
            public void AddForwardListRow(ForwardListRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // ForwardListRow has no null check for address, so reading an unset address throws
                // StrongTypingException. Set it before adding the row.
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaddress);
            }
            
            /// <summary>
            /// NewRow goes through NewRowFromBuilder, so the cast holds. The row is detached until
            /// AddForwardListRow.
            /// </summary>
            public ForwardListRow NewForwardListRow() {
                return ((ForwardListRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Every row this table creates, including rows created while reading XML, is a
            /// ForwardListRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new ForwardListRow(builder);
            }
            
            /// <summary>
            /// DataTable uses this type to build row arrays, so Select results can be cast to
            /// ForwardListRow[].
            /// </summary>
            protected override Type GetRowType() {
                return typeof(ForwardListRow);
            }
        }
        
        /// <summary>
        /// The auto-responder text; the converter writes only subject and body.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class AutoRespondersDataTable : DataTable {
            
            /// <summary>
            /// AutoRespondersRow offers IsnameNull and IsrestrictionNull but no check for subject
            /// or body. Code reading rows can test name and restriction before calling their
            /// getters, but subject and body must be present.
            /// </summary>
            private DataColumn columnsubject;
            private DataColumn columnbody;
            private DataColumn columnname;
            private DataColumn columnrestriction;
            
            internal AutoRespondersDataTable() : base("AutoResponders") {
                this.InitClass();
            }
            
            internal DataColumn subjectColumn { get { return this.columnsubject; } }
            internal DataColumn bodyColumn { get { return this.columnbody; } }
            internal DataColumn nameColumn { get { return this.columnname; } }
            internal DataColumn restrictionColumn { get { return this.columnrestriction; } }
            
            /// <summary>
            /// Same typed cast as the other indexers. An index past Rows.Count - 1 throws from the
            /// Rows collection.
            /// </summary>
            public AutoRespondersRow this[int index] {
                get {
                    return ((AutoRespondersRow)(this.Rows[index]));
                }
            }
            
            /// <summary>
            /// Rows.Add throws if the row is already attached to a table. Nothing limits how many
            /// responder rows the table holds.
            /// </summary>
            public void AddAutoRespondersRow(AutoRespondersRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // Columns are added in this order, which is the order of the child elements inside
                // each AutoResponders element when the set is written as XML.
                this.columnsubject = new DataColumn("subject", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsubject);
                this.columnbody = new DataColumn("body", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnbody);
                this.columnname = new DataColumn("name", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnname);
                this.columnrestriction = new DataColumn("restriction", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrestriction);
            }
            
            /// <summary>
            /// Returns a detached AutoRespondersRow with DBNull in all four columns.
            /// </summary>
            public AutoRespondersRow NewAutoRespondersRow() {
                return ((AutoRespondersRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Makes every row built by this table, including rows read from XML, an
            /// AutoRespondersRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new AutoRespondersRow(builder);
            }
            
            /// <summary>
            /// Lets typed row arrays from calls such as Select be cast to AutoRespondersRow[].
            /// </summary>
            protected override Type GetRowType() {
                return typeof(AutoRespondersRow);
            }
        }
        
        /// <summary>
        /// The MailSettings fields; the converter writes only deleteMailOnForward and useAutoResponse.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class UserSettingsDataTable : DataTable {
            
            /// <summary>
            /// The table has twenty columns. UserSettingsRow has a null check for each one except
            /// deleteMailOnForward and useAutoResponse, so those two are read without a check and
            /// must be set on a row before they are read.
            /// </summary>
            private DataColumn columndeleteMailOnForward;
            private DataColumn columnuseAutoResponse;
            private DataColumn columnisEnabled;
            private DataColumn columnreplyMessageIndicator;
            private DataColumn columnsignature;
            private DataColumn columnembedReplies;
            private DataColumn columncomposeRows;
            private DataColumn columnsortBy;
            private DataColumn columnfolderSortBy;
            private DataColumn columnfolderSortDescending;
            private DataColumn columnsortDescending;
            private DataColumn columnsaveCopyAsSent;
            private DataColumn columndeleteOption;
            private DataColumn columnheaderDisplay;
            private DataColumn columnreplyToAddress;
            private DataColumn columnmessagesPerPage;
            private DataColumn columnautoExpunge;
            private DataColumn columnhideDeletedItems;
            private DataColumn columnmessagesPageRefreshRate;
            private DataColumn columnallowForeignCharacterSets;
            
            /// <summary>
            /// The table name UserSettings names each row's XML element, and each column that holds
            /// a value becomes a child element of it.
            /// </summary>
            internal UserSettingsDataTable() : base("UserSettings") {
                this.InitClass();
            }
            
            internal DataColumn deleteMailOnForwardColumn { get { return this.columndeleteMailOnForward; } }
            internal DataColumn useAutoResponseColumn { get { return this.columnuseAutoResponse; } }
            internal DataColumn isEnabledColumn { get { return this.columnisEnabled; } }
            internal DataColumn replyMessageIndicatorColumn { get { return this.columnreplyMessageIndicator; } }
            internal DataColumn signatureColumn { get { return this.columnsignature; } }
            internal DataColumn embedRepliesColumn { get { return this.columnembedReplies; } }
            internal DataColumn composeRowsColumn { get { return this.columncomposeRows; } }
            internal DataColumn sortByColumn { get { return this.columnsortBy; } }
            internal DataColumn folderSortByColumn { get { return this.columnfolderSortBy; } }
            internal DataColumn folderSortDescendingColumn { get { return this.columnfolderSortDescending; } }
            internal DataColumn sortDescendingColumn { get { return this.columnsortDescending; } }
            internal DataColumn saveCopyAsSentColumn { get { return this.columnsaveCopyAsSent; } }
            internal DataColumn deleteOptionColumn { get { return this.columndeleteOption; } }
            internal DataColumn headerDisplayColumn { get { return this.columnheaderDisplay; } }
            internal DataColumn replyToAddressColumn { get { return this.columnreplyToAddress; } }
            internal DataColumn messagesPerPageColumn { get { return this.columnmessagesPerPage; } }
            internal DataColumn autoExpungeColumn { get { return this.columnautoExpunge; } }
            internal DataColumn hideDeletedItemsColumn { get { return this.columnhideDeletedItems; } }
            internal DataColumn messagesPageRefreshRateColumn { get { return this.columnmessagesPageRefreshRate; } }
            internal DataColumn allowForeignCharacterSetsColumn { get { return this.columnallowForeignCharacterSets; } }
            
            /// <summary>
            /// Same typed cast as the other indexers. An index past Rows.Count - 1 throws from the
            /// Rows collection.
            /// </summary>
            public UserSettingsRow this[int index] {
                get {
                    return ((UserSettingsRow)(this.Rows[index]));
                }
            }
            
            /// <summary>
            /// Rows.Add throws for a row already in a table. Nothing stops a second settings row
            /// from being added, and readers using this[0] see only the first.
            /// </summary>
            public void AddUserSettingsRow(UserSettingsRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // Column types are bool for flags, int for composeRows, messagesPerPage and
                // messagesPageRefreshRate, and string for the rest. Text for an int or bool column
                // has to parse as that type when a file is read into the table.
                this.columndeleteMailOnForward = new DataColumn("deleteMailOnForward", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndeleteMailOnForward);
                this.columnuseAutoResponse = new DataColumn("useAutoResponse", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnuseAutoResponse);
                this.columnisEnabled = new DataColumn("isEnabled", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnisEnabled);
                this.columnreplyMessageIndicator = new DataColumn("replyMessageIndicator", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnreplyMessageIndicator);
                this.columnsignature = new DataColumn("signature", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsignature);
                this.columnembedReplies = new DataColumn("embedReplies", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnembedReplies);
                this.columncomposeRows = new DataColumn("composeRows", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columncomposeRows);
                this.columnsortBy = new DataColumn("sortBy", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsortBy);
                this.columnfolderSortBy = new DataColumn("folderSortBy", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnfolderSortBy);
                this.columnfolderSortDescending = new DataColumn("folderSortDescending", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnfolderSortDescending);
                this.columnsortDescending = new DataColumn("sortDescending", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsortDescending);
                this.columnsaveCopyAsSent = new DataColumn("saveCopyAsSent", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsaveCopyAsSent);
                this.columndeleteOption = new DataColumn("deleteOption", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndeleteOption);
                this.columnheaderDisplay = new DataColumn("headerDisplay", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnheaderDisplay);
                this.columnreplyToAddress = new DataColumn("replyToAddress", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnreplyToAddress);
                this.columnmessagesPerPage = new DataColumn("messagesPerPage", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmessagesPerPage);
                this.columnautoExpunge = new DataColumn("autoExpunge", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnautoExpunge);
                this.columnhideDeletedItems = new DataColumn("hideDeletedItems", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnhideDeletedItems);
                this.columnmessagesPageRefreshRate = new DataColumn("messagesPageRefreshRate", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmessagesPageRefreshRate);
                this.columnallowForeignCharacterSets = new DataColumn("allowForeignCharacterSets", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnallowForeignCharacterSets);
            }
            
            /// <summary>
            /// Returns a detached row with DBNull in all twenty columns. The row has no value until
            /// a setter writes one.
            /// </summary>
            public UserSettingsRow NewUserSettingsRow() {
                return ((UserSettingsRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Makes every row built by this table, including rows read from XML, a
            /// UserSettingsRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new UserSettingsRow(builder);
            }
            
            /// <summary>
            /// Lets typed row arrays from calls such as Select be cast to UserSettingsRow[].
            /// </summary>
            protected override Type GetRowType() {
                return typeof(UserSettingsRow);
            }
        }
        
        /// <summary>
        /// The user's own content filters, in the columns of DomainConfigDataSet.ContentFilters.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ContentFiltersDataTable : DataTable {
            
            /// <summary>
            /// threshold is the only int column, and the other five are strings. ContentFiltersRow
            /// has no Is...Null methods, so each getter throws on an unset column. Callers either
            /// set all six columns or read through the DataRow indexer and compare with
            /// DBNull.Value.
            /// </summary>
            private DataColumn columnaction;
            private DataColumn columntype;
            private DataColumn columnfield;
            private DataColumn columnsearchString;
            private DataColumn columnthreshold;
            private DataColumn columnactionArgument;
            
            /// <summary>
            /// The table name ContentFilters names each row's XML element. Row order in Rows is the
            /// order the filters were added.
            /// </summary>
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
            /// This table has no typed indexer, so callers iterate Rows and cast each entry to
            /// ContentFiltersRow. Adding a row that is already attached throws.
            /// </summary>
            public void AddContentFiltersRow(ContentFiltersRow row) {
                this.Rows.Add(row);
            }
            
            private void InitClass() {
                // Columns are added in this order, which fixes the child element order inside each
                // ContentFilters element when written as XML.
                this.columnaction = new DataColumn("action", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaction);
                this.columntype = new DataColumn("type", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columntype);
                this.columnfield = new DataColumn("field", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnfield);
                this.columnsearchString = new DataColumn("searchString", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsearchString);
                this.columnthreshold = new DataColumn("threshold", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnthreshold);
                this.columnactionArgument = new DataColumn("actionArgument", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnactionArgument);
            }
            
            /// <summary>
            /// Returns a detached ContentFiltersRow with DBNull in all six columns.
            /// </summary>
            public ContentFiltersRow NewContentFiltersRow() {
                return ((ContentFiltersRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Makes every row built by this table, including rows read from XML, a
            /// ContentFiltersRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new ContentFiltersRow(builder);
            }
            
            /// <summary>
            /// Lets typed row arrays from calls such as Select be cast to ContentFiltersRow[].
            /// </summary>
            protected override Type GetRowType() {
                return typeof(ContentFiltersRow);
            }
        }
        
        /// <summary>
        /// Each typed property reads and writes one UserConfig column. A setter writes through the
        /// DataRow indexer, which raises the table's column and row change events and records the
        /// change for AcceptChanges or RejectChanges.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class UserConfigRow : DataRow {
            
            /// <summary>
            /// Cached in the constructor so each property reaches its column object without casting
            /// Table on every access.
            /// </summary>
            private UserConfigDataTable tableUserConfig;
            
            /// <summary>
            /// The builder comes from UserConfigDataTable.NewRowFromBuilder, so Table is a
            /// UserConfigDataTable and this cast succeeds.
            /// </summary>
            internal UserConfigRow(DataRowBuilder rb) : base(rb) {
                this.tableUserConfig = ((UserConfigDataTable)(this.Table));
            }
            
            public string firstName {
                get {
                    try {
                        // Example: on a row from NewUserConfigRow whose firstName was never set,
                        // the column holds DBNull.Value. The cast to string throws
                        // InvalidCastException, and the caller receives StrongTypingException with
                        // that exception as its inner exception.
                        return ((string)(this[this.tableUserConfig.firstNameColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    // On a detached row the value is stored in the row but is not visible in the
                    // table until AddUserConfigRow attaches it.
                    this[this.tableUserConfig.firstNameColumn] = value;
                }
            }
            
            public string lastName {
                get {
                    try {
                        return ((string)(this[this.tableUserConfig.lastNameColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserConfig.lastNameColumn] = value;
                }
            }
            
            public string userName {
                get {
                    try {
                        return ((string)(this[this.tableUserConfig.userNameColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserConfig.userNameColumn] = value;
                }
            }
            
            public string password {
                get {
                    try {
                        // Like the other string getters, this returns the stored text as it is.
                        // Any encoding of the password happens outside this class.
                        return ((string)(this[this.tableUserConfig.passwordColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserConfig.passwordColumn] = value;
                }
            }
            
            public string securityLevel {
                get {
                    try {
                        return ((string)(this[this.tableUserConfig.securityLevelColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserConfig.securityLevelColumn] = value;
                }
            }
            
            public int maxMailboxSize {
                get {
                    try {
                        // For an int column the cast is an unbox, so DBNull fails in the same way.
                        // With no IsmaxMailboxSizeNull, read this only after it has been set or
                        // loaded from a file that contains the element.
                        return ((int)(this[this.tableUserConfig.maxMailboxSizeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserConfig.maxMailboxSizeColumn] = value;
                }
            }
            
            public bool lockPassword {
                get {
                    try {
                        // Unboxing DBNull to bool throws too. Call IslockPasswordNull first when
                        // the value may be unset.
                        return ((bool)(this[this.tableUserConfig.lockPasswordColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserConfig.lockPasswordColumn] = value;
                }
            }
            
            /// <summary>
            /// This is the only null check on UserConfigRow. The other six columns have none, so
            /// their getters throw when the column is unset.
            /// </summary>
            public bool IslockPasswordNull() { return this.IsNull(this.tableUserConfig.lockPasswordColumn); }
        }
        
        /// <summary>
        /// Typed row for ForwardList, with a single address property.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ForwardListRow : DataRow {
            
            /// <summary>
            /// Cached table reference so address can be reached by its column object, with no name
            /// lookup.
            /// </summary>
            private ForwardListDataTable tableForwardList;
            
            /// <summary>
            /// The builder comes from ForwardListDataTable.NewRowFromBuilder, so the cast to
            /// ForwardListDataTable holds.
            /// </summary>
            internal ForwardListRow(DataRowBuilder rb) : base(rb) {
                this.tableForwardList = ((ForwardListDataTable)(this.Table));
            }
            
            public string address {
                get {
                    try {
                        // An unset address holds DBNull, so this cast throws and is rethrown as
                        // StrongTypingException, because the row has no IsaddressNull.
                        return ((string)(this[this.tableForwardList.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    // Writing a string stores it in the current version of the row and raises the
                    // table's change events once the row is attached.
                    this[this.tableForwardList.addressColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Typed row for AutoResponders. Only name and restriction have null checks, listed at the
        /// end of the class.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class AutoRespondersRow : DataRow {
            
            /// <summary>
            /// Cached table reference used by all four properties to reach their columns.
            /// </summary>
            private AutoRespondersDataTable tableAutoResponders;
            
            /// <summary>
            /// The builder comes from AutoRespondersDataTable.NewRowFromBuilder, so the cast holds.
            /// </summary>
            internal AutoRespondersRow(DataRowBuilder rb) : base(rb) {
                this.tableAutoResponders = ((AutoRespondersDataTable)(this.Table));
            }
            
            public string subject {
                get {
                    try {
                        // With no IssubjectNull, reading an unset subject throws
                        // StrongTypingException. Set subject before anything reads the row.
                        return ((string)(this[this.tableAutoResponders.subjectColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAutoResponders.subjectColumn] = value;
                }
            }
            
            public string body {
                get {
                    try {
                        // body behaves like subject: there is no null check, so it must be set
                        // before it is read.
                        return ((string)(this[this.tableAutoResponders.bodyColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAutoResponders.bodyColumn] = value;
                }
            }
            
            public string name {
                get {
                    try {
                        // Call IsnameNull first. Rows that were never given a name hold DBNull,
                        // and this getter throws for them.
                        return ((string)(this[this.tableAutoResponders.nameColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAutoResponders.nameColumn] = value;
                }
            }
            
            public string restriction {
                get {
                    try {
                        // restriction can also be unset. Test IsrestrictionNull before reading to
                        // avoid StrongTypingException.
                        return ((string)(this[this.tableAutoResponders.restrictionColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableAutoResponders.restrictionColumn] = value;
                }
            }
            
            /// <summary>
            /// These two checks ask the table's column objects whether the current value is DBNull,
            /// without casting, so they never throw for an unset column.
            /// </summary>
            public bool IsnameNull() { return this.IsNull(this.tableAutoResponders.nameColumn); }
            public bool IsrestrictionNull() { return this.IsNull(this.tableAutoResponders.restrictionColumn); }
        }
        
        /// <summary>
        /// Typed row for UserSettings. Each of the twenty properties casts or writes one column,
        /// and DBNull reads throw StrongTypingException.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class UserSettingsRow : DataRow {
            
            /// <summary>
            /// Cached table reference used by every property and null check in this row.
            /// </summary>
            private UserSettingsDataTable tableUserSettings;
            
            /// <summary>
            /// The builder comes from UserSettingsDataTable.NewRowFromBuilder, so the cast holds.
            /// </summary>
            internal UserSettingsRow(DataRowBuilder rb) : base(rb) {
                this.tableUserSettings = ((UserSettingsDataTable)(this.Table));
            }
            
            public bool deleteMailOnForward {
                get {
                    try {
                        // deleteMailOnForward and useAutoResponse have no null checks, so an unset
                        // value can only be found by catching StrongTypingException.
                        return ((bool)(this[this.tableUserSettings.deleteMailOnForwardColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.deleteMailOnForwardColumn] = value;
                }
            }
            
            public bool useAutoResponse {
                get {
                    try {
                        return ((bool)(this[this.tableUserSettings.useAutoResponseColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.useAutoResponseColumn] = value;
                }
            }
            
            public bool isEnabled {
                get {
                    try {
                        // isEnabled and the properties after it each have an Is...Null method.
                        // Test it before reading any of these settings from a row that may not
                        // have been fully filled.
                        return ((bool)(this[this.tableUserSettings.isEnabledColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.isEnabledColumn] = value;
                }
            }
            
            public string replyMessageIndicator {
                get {
                    try {
                        return ((string)(this[this.tableUserSettings.replyMessageIndicatorColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.replyMessageIndicatorColumn] = value;
                }
            }
            
            public string signature {
                get {
                    try {
                        return ((string)(this[this.tableUserSettings.signatureColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.signatureColumn] = value;
                }
            }
            
            public bool embedReplies {
                get {
                    try {
                        return ((bool)(this[this.tableUserSettings.embedRepliesColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.embedRepliesColumn] = value;
                }
            }
            
            public int composeRows {
                get {
                    try {
                        // composeRows is an int column. An unset value throws on the unbox here,
                        // so check IscomposeRowsNull first.
                        return ((int)(this[this.tableUserSettings.composeRowsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.composeRowsColumn] = value;
                }
            }
            
            public string sortBy {
                get {
                    try {
                        return ((string)(this[this.tableUserSettings.sortByColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.sortByColumn] = value;
                }
            }
            
            public string folderSortBy {
                get {
                    try {
                        return ((string)(this[this.tableUserSettings.folderSortByColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.folderSortByColumn] = value;
                }
            }
            
            public bool folderSortDescending {
                get {
                    try {
                        return ((bool)(this[this.tableUserSettings.folderSortDescendingColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.folderSortDescendingColumn] = value;
                }
            }
            
            public bool sortDescending {
                get {
                    try {
                        return ((bool)(this[this.tableUserSettings.sortDescendingColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.sortDescendingColumn] = value;
                }
            }
            
            public bool saveCopyAsSent {
                get {
                    try {
                        return ((bool)(this[this.tableUserSettings.saveCopyAsSentColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.saveCopyAsSentColumn] = value;
                }
            }
            
            public string deleteOption {
                get {
                    try {
                        return ((string)(this[this.tableUserSettings.deleteOptionColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.deleteOptionColumn] = value;
                }
            }
            
            public string headerDisplay {
                get {
                    try {
                        return ((string)(this[this.tableUserSettings.headerDisplayColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.headerDisplayColumn] = value;
                }
            }
            
            public string replyToAddress {
                get {
                    try {
                        return ((string)(this[this.tableUserSettings.replyToAddressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.replyToAddressColumn] = value;
                }
            }
            
            public int messagesPerPage {
                get {
                    try {
                        // messagesPerPage and messagesPageRefreshRate are ints with no range
                        // checks. Any int, including zero or a negative number, is stored as
                        // given.
                        return ((int)(this[this.tableUserSettings.messagesPerPageColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.messagesPerPageColumn] = value;
                }
            }
            
            public bool autoExpunge {
                get {
                    try {
                        return ((bool)(this[this.tableUserSettings.autoExpungeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.autoExpungeColumn] = value;
                }
            }
            
            public bool hideDeletedItems {
                get {
                    try {
                        return ((bool)(this[this.tableUserSettings.hideDeletedItemsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.hideDeletedItemsColumn] = value;
                }
            }
            
            public int messagesPageRefreshRate {
                get {
                    try {
                        return ((int)(this[this.tableUserSettings.messagesPageRefreshRateColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.messagesPageRefreshRateColumn] = value;
                }
            }
            
            public bool allowForeignCharacterSets {
                get {
                    try {
                        return ((bool)(this[this.tableUserSettings.allowForeignCharacterSetsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserSettings.allowForeignCharacterSetsColumn] = value;
                }
            }
            
            /// <summary>
            /// Each check reads IsNull on the matching cached column, so it answers without casting
            /// and never throws for an unset value.
            /// </summary>
            public bool IsisEnabledNull() { return this.IsNull(this.tableUserSettings.isEnabledColumn); }
            public bool IsreplyMessageIndicatorNull() { return this.IsNull(this.tableUserSettings.replyMessageIndicatorColumn); }
            public bool IssignatureNull() { return this.IsNull(this.tableUserSettings.signatureColumn); }
            public bool IsembedRepliesNull() { return this.IsNull(this.tableUserSettings.embedRepliesColumn); }
            public bool IscomposeRowsNull() { return this.IsNull(this.tableUserSettings.composeRowsColumn); }
            public bool IssortByNull() { return this.IsNull(this.tableUserSettings.sortByColumn); }
            public bool IsfolderSortByNull() { return this.IsNull(this.tableUserSettings.folderSortByColumn); }
            public bool IsfolderSortDescendingNull() { return this.IsNull(this.tableUserSettings.folderSortDescendingColumn); }
            public bool IssortDescendingNull() { return this.IsNull(this.tableUserSettings.sortDescendingColumn); }
            public bool IssaveCopyAsSentNull() { return this.IsNull(this.tableUserSettings.saveCopyAsSentColumn); }
            public bool IsdeleteOptionNull() { return this.IsNull(this.tableUserSettings.deleteOptionColumn); }
            public bool IsheaderDisplayNull() { return this.IsNull(this.tableUserSettings.headerDisplayColumn); }
            public bool IsreplyToAddressNull() { return this.IsNull(this.tableUserSettings.replyToAddressColumn); }
            public bool IsmessagesPerPageNull() { return this.IsNull(this.tableUserSettings.messagesPerPageColumn); }
            public bool IsautoExpungeNull() { return this.IsNull(this.tableUserSettings.autoExpungeColumn); }
            public bool IshideDeletedItemsNull() { return this.IsNull(this.tableUserSettings.hideDeletedItemsColumn); }
            public bool IsmessagesPageRefreshRateNull() { return this.IsNull(this.tableUserSettings.messagesPageRefreshRateColumn); }
            public bool IsallowForeignCharacterSetsNull() { return this.IsNull(this.tableUserSettings.allowForeignCharacterSetsColumn); }
        }
        
        /// <summary>
        /// Typed row for ContentFilters with six properties and no null checks. Every getter throws
        /// StrongTypingException on an unset column.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ContentFiltersRow : DataRow {
            
            /// <summary>
            /// Cached table reference so each property can index by its column object.
            /// </summary>
            private ContentFiltersDataTable tableContentFilters;
            
            /// <summary>
            /// The builder comes from ContentFiltersDataTable.NewRowFromBuilder, so the cast holds.
            /// </summary>
            internal ContentFiltersRow(DataRowBuilder rb) : base(rb) {
                this.tableContentFilters = ((ContentFiltersDataTable)(this.Table));
            }
            
            public string action {
                get {
                    try {
                        // With no IsactionNull, an unset action throws here. Set action before the
                        // row is read.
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
            
            public int threshold {
                get {
                    try {
                        // threshold is the one int column. An unset value fails the unbox and is
                        // rethrown as StrongTypingException, so set it on every filter row, even
                        // for filter types that may not use it.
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
                    // actionArgument, like the other string setters, stores whatever string is
                    // given. The table does not check it against action or type.
                    this[this.tableContentFilters.actionArgumentColumn] = value;
                }
            }
        }
    }
}
