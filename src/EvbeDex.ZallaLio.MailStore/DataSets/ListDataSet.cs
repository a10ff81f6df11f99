/*
 * Defines a typed DataSet for one mailing list's settings, made of five tables. ListInfo holds the
 * moderator and description, ListOptions holds fifteen option columns, DigestOptions holds ten
 * digest columns, and PostList and KillList hold one address per row. Every column maps as an
 * element, so ReadXml and WriteXml treat each row as an element named after its table, with one
 * child element per column. Each table's NewRowFromBuilder override makes its New...Row method
 * return the typed row, whose cached table reference gives its properties the column objects. No
 * keys, constraints or relations are declared.
 */
namespace EvbeDex.ZallaLio.MailStore.DataSets {
    using System;
    using System.Data;
    
    
    /// <summary>
    /// list.xml: a mailing list's moderator and description, its options, its digest options and
    /// its poster and kill lists.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.ToolboxItem(true)]
    public class ListDataSet : DataSet {
        
        /// <summary>
        /// Each field is set once in InitClass and exposed by the matching property. They are the
        /// same table objects held in Tables.
        /// </summary>
        private ListInfoDataTable tableListInfo;
        private ListOptionsDataTable tableListOptions;
        private DigestOptionsDataTable tableDigestOptions;
        private PostListDataTable tablePostList;
        private KillListDataTable tableKillList;
        
        /// <summary>
        /// All five tables are built at construction. A caller can then ReadXml into the instance,
        /// or create and add rows.
        /// </summary>
        public ListDataSet() {
            this.InitClass();
        }
        
        /// <summary>
        /// Typed shortcuts to the tables, equal to Tables[0] through Tables[4] in InitClass order.
        /// </summary>
        public ListInfoDataTable ListInfo { get { return this.tableListInfo; } }
        public ListOptionsDataTable ListOptions { get { return this.tableListOptions; } }
        public DigestOptionsDataTable DigestOptions { get { return this.tableDigestOptions; } }
        public PostListDataTable PostList { get { return this.tablePostList; } }
        public KillListDataTable KillList { get { return this.tableKillList; } }
        
        /// <summary>
        /// DataSetName and Namespace set the root element and the XML namespace used by ReadXml and
        /// WriteXml. Locale governs string comparison and sorting in every table. Tables land at
        /// indexes 0 to 4 in the order they are added here.
        /// </summary>
        private void InitClass() {
            this.DataSetName = "ListDataSet";
            this.Namespace = "http://tempuri.org/ListDataSet.xsd";
            this.Locale = new System.Globalization.CultureInfo("en-US");
            this.tableListInfo = new ListInfoDataTable();
            base.Tables.Add(this.tableListInfo);
            this.tableListOptions = new ListOptionsDataTable();
            base.Tables.Add(this.tableListOptions);
            this.tableDigestOptions = new DigestOptionsDataTable();
            base.Tables.Add(this.tableDigestOptions);
            this.tablePostList = new PostListDataTable();
            base.Tables.Add(this.tablePostList);
            this.tableKillList = new KillListDataTable();
            base.Tables.Add(this.tableKillList);
        }
        
        /// <summary>
        /// Holds the list's moderator and description. The class has no Add method, so a row from
        /// NewListInfoRow must be added with Rows.Add, or it stays detached and WriteXml leaves it
        /// out. No key limits the table to one row.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ListInfoDataTable : DataTable {
            
            private DataColumn columnmoderator;
            private DataColumn columndescription;
            
            /// <summary>
            /// The table name ListInfo is also the element name of each of its rows in the XML.
            /// </summary>
            internal ListInfoDataTable() : base("ListInfo") {
                this.InitClass();
            }
            
            internal DataColumn moderatorColumn { get { return this.columnmoderator; } }
            internal DataColumn descriptionColumn { get { return this.columndescription; } }
            
            /// <summary>
            /// Both columns are strings mapped as elements and allow DBNull. A row read from XML
            /// with no moderator or description element therefore holds DBNull there, and its
            /// getter throws.
            /// </summary>
            private void InitClass() {
                this.columnmoderator = new DataColumn("moderator", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmoderator);
                this.columndescription = new DataColumn("description", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndescription);
            }
            
            /// <summary>
            /// NewRow routes through NewRowFromBuilder, so this cast holds. The returned row holds
            /// DBNull in both columns until they are assigned.
            /// </summary>
            public ListInfoRow NewListInfoRow() {
                return ((ListInfoRow)(this.NewRow()));
            }
            
            /// <summary>
            /// DataTable calls this override whenever it creates a row, including rows built while
            /// reading XML, so every row in this table is a ListInfoRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new ListInfoRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(ListInfoRow);
            }
        }
        
        /// <summary>
        /// One row of list-wide options: ten booleans, two ints and three strings. Like ListInfo,
        /// the table has no Add method and no key, so rows are added with Rows.Add and nothing
        /// stops a second options row.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ListOptionsDataTable : DataTable {
            
            private DataColumn columnallowUnsubscribeViaSubject;
            private DataColumn columndisableListCommand;
            private DataColumn columndisableSubscriptions;
            private DataColumn columnenableDigest;
            private DataColumn columnenablePosterList;
            private DataColumn columnmaxMessageSize;
            private DataColumn columnpassword;
            private DataColumn columnpostingPermissions;
            private DataColumn columnprependSubject;
            private DataColumn columnrecipientsPerMessage;
            private DataColumn columnreplyToList;
            private DataColumn columnrequirePassword;
            private DataColumn columnsubject;
            private DataColumn columnuseHeader;
            private DataColumn columnuseTrailer;
            
            /// <summary>
            /// The name ListOptions fixes the element that each options row is read from and
            /// written to.
            /// </summary>
            internal ListOptionsDataTable() : base("ListOptions") {
                this.InitClass();
            }
            
            /// <summary>
            /// The internal column properties let ListOptionsRow index its cells by DataColumn
            /// object rather than by name.
            /// </summary>
            internal DataColumn allowUnsubscribeViaSubjectColumn { get { return this.columnallowUnsubscribeViaSubject; } }
            internal DataColumn disableListCommandColumn { get { return this.columndisableListCommand; } }
            internal DataColumn disableSubscriptionsColumn { get { return this.columndisableSubscriptions; } }
            internal DataColumn enableDigestColumn { get { return this.columnenableDigest; } }
            internal DataColumn enablePosterListColumn { get { return this.columnenablePosterList; } }
            internal DataColumn maxMessageSizeColumn { get { return this.columnmaxMessageSize; } }
            internal DataColumn passwordColumn { get { return this.columnpassword; } }
            internal DataColumn postingPermissionsColumn { get { return this.columnpostingPermissions; } }
            internal DataColumn prependSubjectColumn { get { return this.columnprependSubject; } }
            internal DataColumn recipientsPerMessageColumn { get { return this.columnrecipientsPerMessage; } }
            internal DataColumn replyToListColumn { get { return this.columnreplyToList; } }
            internal DataColumn requirePasswordColumn { get { return this.columnrequirePassword; } }
            internal DataColumn subjectColumn { get { return this.columnsubject; } }
            internal DataColumn useHeaderColumn { get { return this.columnuseHeader; } }
            internal DataColumn useTrailerColumn { get { return this.columnuseTrailer; } }
            
            /// <summary>
            /// Each column's type decides how its element text is converted when read: bool columns
            /// become bool values and int columns become int values. Columns are added in this
            /// order, which sets their ordinals and the order of their child elements on write.
            /// </summary>
            private void InitClass() {
                this.columnallowUnsubscribeViaSubject = new DataColumn("allowUnsubscribeViaSubject", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnallowUnsubscribeViaSubject);
                this.columndisableListCommand = new DataColumn("disableListCommand", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndisableListCommand);
                this.columndisableSubscriptions = new DataColumn("disableSubscriptions", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columndisableSubscriptions);
                this.columnenableDigest = new DataColumn("enableDigest", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnenableDigest);
                this.columnenablePosterList = new DataColumn("enablePosterList", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnenablePosterList);
                this.columnmaxMessageSize = new DataColumn("maxMessageSize", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmaxMessageSize);
                this.columnpassword = new DataColumn("password", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpassword);
                this.columnpostingPermissions = new DataColumn("postingPermissions", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnpostingPermissions);
                this.columnprependSubject = new DataColumn("prependSubject", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnprependSubject);
                this.columnrecipientsPerMessage = new DataColumn("recipientsPerMessage", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrecipientsPerMessage);
                this.columnreplyToList = new DataColumn("replyToList", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnreplyToList);
                this.columnrequirePassword = new DataColumn("requirePassword", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnrequirePassword);
                this.columnsubject = new DataColumn("subject", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsubject);
                this.columnuseHeader = new DataColumn("useHeader", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnuseHeader);
                this.columnuseTrailer = new DataColumn("useTrailer", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnuseTrailer);
            }
            
            /// <summary>
            /// Returns a detached ListOptionsRow whose columns are all DBNull. Because the bool and
            /// int getters unbox, reading any of them before it is set throws
            /// StrongTypingException.
            /// </summary>
            public ListOptionsRow NewListOptionsRow() {
                return ((ListOptionsRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Every ListOptions row, whether made by NewRow or while reading XML, is built here as
            /// a ListOptionsRow. The cast in NewListOptionsRow depends on this.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new ListOptionsRow(builder);
            }
            
            /// <summary>
            /// Gives DataTable the ListOptionsRow type for the typed row arrays it builds.
            /// </summary>
            protected override Type GetRowType() {
                return typeof(ListOptionsRow);
            }
        }
        
        /// <summary>
        /// Digest settings: two send dates kept as plain strings, an int trigger size, a string
        /// trigger type, four booleans, a subject and a mailbox. The dates are not parsed, so any
        /// ordering or arithmetic on them must parse the text first.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class DigestOptionsDataTable : DataTable {
            
            private DataColumn columnlastSendDate;
            private DataColumn columnnextSendDate;
            private DataColumn columnsendTriggerSize;
            private DataColumn columnsendTriggerType;
            private DataColumn columnstripNonTextAttachments;
            private DataColumn columnsubject;
            private DataColumn columnuseHeader;
            private DataColumn columnuseSeparator;
            private DataColumn columnuseTrailer;
            private DataColumn columnmailbox;
            
            /// <summary>
            /// The name DigestOptions is the element name of each digest row.
            /// </summary>
            internal DigestOptionsDataTable() : base("DigestOptions") {
                this.InitClass();
            }
            
            /// <summary>
            /// Internal column handles used by DigestOptionsRow to reach each cell.
            /// </summary>
            internal DataColumn lastSendDateColumn { get { return this.columnlastSendDate; } }
            internal DataColumn nextSendDateColumn { get { return this.columnnextSendDate; } }
            internal DataColumn sendTriggerSizeColumn { get { return this.columnsendTriggerSize; } }
            internal DataColumn sendTriggerTypeColumn { get { return this.columnsendTriggerType; } }
            internal DataColumn stripNonTextAttachmentsColumn { get { return this.columnstripNonTextAttachments; } }
            internal DataColumn subjectColumn { get { return this.columnsubject; } }
            internal DataColumn useHeaderColumn { get { return this.columnuseHeader; } }
            internal DataColumn useSeparatorColumn { get { return this.columnuseSeparator; } }
            internal DataColumn useTrailerColumn { get { return this.columnuseTrailer; } }
            internal DataColumn mailboxColumn { get { return this.columnmailbox; } }
            
            /// <summary>
            /// subject, useHeader and useTrailer reuse column names from ListOptionsDataTable. They
            /// are separate columns in a separate table, written under DigestOptions elements, so
            /// the two sets of values never mix. mailbox is added last, so it is the last child
            /// element written.
            /// </summary>
            private void InitClass() {
                this.columnlastSendDate = new DataColumn("lastSendDate", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastSendDate);
                this.columnnextSendDate = new DataColumn("nextSendDate", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnnextSendDate);
                this.columnsendTriggerSize = new DataColumn("sendTriggerSize", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsendTriggerSize);
                this.columnsendTriggerType = new DataColumn("sendTriggerType", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsendTriggerType);
                this.columnstripNonTextAttachments = new DataColumn("stripNonTextAttachments", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnstripNonTextAttachments);
                this.columnsubject = new DataColumn("subject", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnsubject);
                this.columnuseHeader = new DataColumn("useHeader", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnuseHeader);
                this.columnuseSeparator = new DataColumn("useSeparator", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnuseSeparator);
                this.columnuseTrailer = new DataColumn("useTrailer", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnuseTrailer);
                this.columnmailbox = new DataColumn("mailbox", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnmailbox);
            }
            
            /// <summary>
            /// The row starts detached with DBNull in every column. Reading sendTriggerSize or any
            /// bool before it is set throws StrongTypingException.
            /// </summary>
            public DigestOptionsRow NewDigestOptionsRow() {
                return ((DigestOptionsRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Makes NewRow produce DigestOptionsRow instances, which the cast in
            /// NewDigestOptionsRow needs.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new DigestOptionsRow(builder);
            }
            
            /// <summary>
            /// Reports DigestOptionsRow as the row type for arrays DataTable creates.
            /// </summary>
            protected override Type GetRowType() {
                return typeof(DigestOptionsRow);
            }
        }
        
        /// <summary>
        /// Each row holds one poster-list address. The table has no primary key, so Rows.Find
        /// throws MissingPrimaryKeyException and the same address can be stored twice.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class PostListDataTable : DataTable {
            
            private DataColumn columnaddress;
            
            internal PostListDataTable() : base("PostList") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            
            /// <summary>
            /// A single string element per row, so each address row is written as a PostList
            /// element containing one address element.
            /// </summary>
            private void InitClass() {
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaddress);
            }
            
            /// <summary>
            /// Returns a detached row. Add it with Rows.Add, since this class has no Add method.
            /// </summary>
            public PostListRow NewPostListRow() {
                return ((PostListRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Ensures rows created by NewRow or by reading Xml are PostListRow objects.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new PostListRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(PostListRow);
            }
        }
        
        /// <summary>
        /// Same shape as PostListDataTable but a separate table, so one address can appear in both
        /// lists. Only the table and element name KillList differ.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class KillListDataTable : DataTable {
            
            private DataColumn columnaddress;
            
            internal KillListDataTable() : base("KillList") {
                this.InitClass();
            }
            
            internal DataColumn addressColumn { get { return this.columnaddress; } }
            
            /// <summary>
            /// The single address column is a string element, and any text is accepted as given.
            /// </summary>
            private void InitClass() {
                this.columnaddress = new DataColumn("address", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnaddress);
            }
            
            /// <summary>
            /// Detached until added with Rows.Add. Until address is set, reading it throws
            /// StrongTypingException.
            /// </summary>
            public KillListRow NewKillListRow() {
                return ((KillListRow)(this.NewRow()));
            }
            
            /// <summary>
            /// Builds every KillList row as a KillListRow, which the cast in NewKillListRow relies
            /// on.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new KillListRow(builder);
            }
            
            protected override Type GetRowType() {
                return typeof(KillListRow);
            }
        }
        
        /// <summary>
        /// Typed access to a ListInfo row. Each property reads or writes one column through the
        /// cached table's column objects.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ListInfoRow : DataRow {
            
            private ListInfoDataTable tableListInfo;
            
            /// <summary>
            /// Only ListInfoDataTable.NewRowFromBuilder calls this, so the cast of Table holds. The
            /// cached reference saves a cast on every property access.
            /// </summary>
            internal ListInfoRow(DataRowBuilder rb) : base(rb) {
                this.tableListInfo = ((ListInfoDataTable)(this.Table));
            }
            
            /// <summary>
            /// The getter casts the stored object. DBNull fails that cast and is rethrown as
            /// StrongTypingException, so a ListInfo element with no moderator child throws here.
            /// </summary>
            public string moderator {
                get {
                    try {
                        return ((string)(this[this.tableListInfo.moderatorColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListInfo.moderatorColumn] = value;
                }
            }
            
            /// <summary>
            /// The description column follows the same rule: it throws on DBNull, and the setter
            /// writes the value unchanged.
            /// </summary>
            public string description {
                get {
                    try {
                        return ((string)(this[this.tableListInfo.descriptionColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListInfo.descriptionColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Property types must match the column types set in ListOptionsDataTable.InitClass. If a
        /// column type changes without the property, the getter's cast fails on every row and
        /// surfaces as StrongTypingException.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class ListOptionsRow : DataRow {
            
            private ListOptionsDataTable tableListOptions;
            
            /// <summary>
            /// The cast holds because ListOptionsDataTable.NewRowFromBuilder is the only caller.
            /// </summary>
            internal ListOptionsRow(DataRowBuilder rb) : base(rb) {
                this.tableListOptions = ((ListOptionsDataTable)(this.Table));
            }
            
            /// <summary>
            /// The bool and int getters unbox the stored value. DBNull fails the unbox with
            /// InvalidCastException, which surfaces as StrongTypingException. A row read from XML
            /// without allowUnsubscribeViaSubject therefore throws here rather than returning
            /// false.
            /// </summary>
            public bool allowUnsubscribeViaSubject {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.allowUnsubscribeViaSubjectColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.allowUnsubscribeViaSubjectColumn] = value;
                }
            }
            
            public bool disableListCommand {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.disableListCommandColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.disableListCommandColumn] = value;
                }
            }
            
            public bool disableSubscriptions {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.disableSubscriptionsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.disableSubscriptionsColumn] = value;
                }
            }
            
            /// <summary>
            /// enableDigest is stored only in this row. Nothing in this class links it to whether a
            /// DigestOptions row exists.
            /// </summary>
            public bool enableDigest {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.enableDigestColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.enableDigestColumn] = value;
                }
            }
            
            /// <summary>
            /// Likewise, enablePosterList is independent of whether PostList holds any rows.
            /// </summary>
            public bool enablePosterList {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.enablePosterListColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.enablePosterListColumn] = value;
                }
            }
            
            /// <summary>
            /// maxMessageSize is unboxed as an int. No range is enforced, so zero or negative
            /// values are stored and returned as given.
            /// </summary>
            public int maxMessageSize {
                get {
                    try {
                        return ((int)(this[this.tableListOptions.maxMessageSizeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.maxMessageSizeColumn] = value;
                }
            }
            
            public string password {
                get {
                    try {
                        return ((string)(this[this.tableListOptions.passwordColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.passwordColumn] = value;
                }
            }
            
            /// <summary>
            /// postingPermissions is free text. The setter accepts any string, and nothing here
            /// checks it against a fixed set of values.
            /// </summary>
            public string postingPermissions {
                get {
                    try {
                        return ((string)(this[this.tableListOptions.postingPermissionsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.postingPermissionsColumn] = value;
                }
            }
            
            public bool prependSubject {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.prependSubjectColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.prependSubjectColumn] = value;
                }
            }
            
            /// <summary>
            /// recipientsPerMessage, like maxMessageSize, is an int with no range check in this
            /// class.
            /// </summary>
            public int recipientsPerMessage {
                get {
                    try {
                        return ((int)(this[this.tableListOptions.recipientsPerMessageColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.recipientsPerMessageColumn] = value;
                }
            }
            
            public bool replyToList {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.replyToListColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.replyToListColumn] = value;
                }
            }
            
            /// <summary>
            /// requirePassword and password are separate columns, and nothing in this class keeps
            /// them in step.
            /// </summary>
            public bool requirePassword {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.requirePasswordColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.requirePasswordColumn] = value;
                }
            }
            
            /// <summary>
            /// This subject belongs to the ListOptions row and is independent of
            /// DigestOptionsRow.subject.
            /// </summary>
            public string subject {
                get {
                    try {
                        return ((string)(this[this.tableListOptions.subjectColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.subjectColumn] = value;
                }
            }
            
            public bool useHeader {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.useHeaderColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.useHeaderColumn] = value;
                }
            }
            
            public bool useTrailer {
                get {
                    try {
                        return ((bool)(this[this.tableListOptions.useTrailerColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableListOptions.useTrailerColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Typed access to a DigestOptions row, using the same cached-table pattern as the other
        /// row classes.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class DigestOptionsRow : DataRow {
            
            private DigestOptionsDataTable tableDigestOptions;
            
            /// <summary>
            /// The cast holds because only DigestOptionsDataTable builds these rows.
            /// </summary>
            internal DigestOptionsRow(DataRowBuilder rb) : base(rb) {
                this.tableDigestOptions = ((DigestOptionsDataTable)(this.Table));
            }
            
            /// <summary>
            /// The send dates are strings, so the getter returns the text exactly as stored with no
            /// date validation. Comparing two of them as strings orders them character by
            /// character, not by time.
            /// </summary>
            public string lastSendDate {
                get {
                    try {
                        return ((string)(this[this.tableDigestOptions.lastSendDateColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.lastSendDateColumn] = value;
                }
            }
            
            public string nextSendDate {
                get {
                    try {
                        return ((string)(this[this.tableDigestOptions.nextSendDateColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.nextSendDateColumn] = value;
                }
            }
            
            /// <summary>
            /// sendTriggerSize unboxes an int and throws StrongTypingException on DBNull. No range
            /// is enforced here.
            /// </summary>
            public int sendTriggerSize {
                get {
                    try {
                        return ((int)(this[this.tableDigestOptions.sendTriggerSizeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.sendTriggerSizeColumn] = value;
                }
            }
            
            /// <summary>
            /// sendTriggerType is free text. Nothing in this class ties it to sendTriggerSize or to
            /// a fixed set of values.
            /// </summary>
            public string sendTriggerType {
                get {
                    try {
                        return ((string)(this[this.tableDigestOptions.sendTriggerTypeColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.sendTriggerTypeColumn] = value;
                }
            }
            
            /// <summary>
            /// stripNonTextAttachments unboxes like the other bool getters, so DBNull throws
            /// instead of defaulting to false.
            /// </summary>
            public bool stripNonTextAttachments {
                get {
                    try {
                        return ((bool)(this[this.tableDigestOptions.stripNonTextAttachmentsColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.stripNonTextAttachmentsColumn] = value;
                }
            }
            
            public string subject {
                get {
                    try {
                        return ((string)(this[this.tableDigestOptions.subjectColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.subjectColumn] = value;
                }
            }
            
            public bool useHeader {
                get {
                    try {
                        return ((bool)(this[this.tableDigestOptions.useHeaderColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.useHeaderColumn] = value;
                }
            }
            
            public bool useSeparator {
                get {
                    try {
                        return ((bool)(this[this.tableDigestOptions.useSeparatorColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.useSeparatorColumn] = value;
                }
            }
            
            public bool useTrailer {
                get {
                    try {
                        return ((bool)(this[this.tableDigestOptions.useTrailerColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.useTrailerColumn] = value;
                }
            }
            
            /// <summary>
            /// mailbox is read and written as plain text, like the other string properties.
            /// </summary>
            public string mailbox {
                get {
                    try {
                        return ((string)(this[this.tableDigestOptions.mailboxColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableDigestOptions.mailboxColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Typed access to one poster-list address.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class PostListRow : DataRow {
            
            private PostListDataTable tablePostList;
            
            internal PostListRow(DataRowBuilder rb) : base(rb) {
                this.tablePostList = ((PostListDataTable)(this.Table));
            }
            
            /// <summary>
            /// Throws StrongTypingException when address is DBNull, as on a new row before it is
            /// assigned. The setter stores the value without trimming or validation.
            /// </summary>
            public string address {
                get {
                    try {
                        return ((string)(this[this.tablePostList.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePostList.addressColumn] = value;
                }
            }
        }
        
        /// <summary>
        /// Typed access to one kill-list address. The class mirrors PostListRow but is bound to
        /// KillListDataTable.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public class KillListRow : DataRow {
            
            private KillListDataTable tableKillList;
            
            internal KillListRow(DataRowBuilder rb) : base(rb) {
                this.tableKillList = ((KillListDataTable)(this.Table));
            }
            
            /// <summary>
            /// Same rules as PostListRow.address: reading DBNull throws StrongTypingException, and
            /// writes store the text unchanged.
            /// </summary>
            public string address {
                get {
                    try {
                        return ((string)(this[this.tableKillList.addressColumn]));
                    }
                    catch (InvalidCastException e) {
                        throw new StrongTypingException("Cannot get value because it is DBNull.", e);
                    }
                }
                set {
                    this[this.tableKillList.addressColumn] = value;
                }
            }
        }
    }
}
