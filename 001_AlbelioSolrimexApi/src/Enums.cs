namespace Albelio.Solrimex.Api
{
    /// <summary>
    /// Change state of a local record before it is sent; CopiedAsNew marks a copy saved as a new
    /// record.
    /// </summary>
    public enum LocalRecordStatus
    {
        Unchanged,
        New,
        Modified,
        Removed,
        CopiedAsNew,
        // States of the mobile app that no value above stands for.
        NewGWA,
        NONE,
        NotSaved,
        NewLocal,
        LocalOnly,
        DeleteRejected,
        ERROR,
        // The mobile app names these states differently from file to file.
        Updated = Modified,
        Changed = Modified,
        Edited = Modified,
        Draft = Modified,
        PATCH = Modified,
        UPDATED = Modified,
        NotSynchronized = Modified,
        NewLocalChanged = Modified,
        EditLocalChanged = Modified,
        Original = Unchanged,
        Synchronized = Unchanged,
        SYNCHRONIZED = Unchanged,
        SENT = Unchanged,
        NotChanged = Unchanged,
        NormalRecord = Unchanged,
        None = Unchanged,
        InSync = Unchanged,
        Existing = Unchanged,
        Local = Unchanged,
        ReadyForSync = Unchanged,
        NotFinished = Unchanged,
        NEW = New,
        Created = New,
        Standard = New,
        Inserted = New,
        ADDED = New,
        MarkedForCreate = New,
        NEW_AND_FINISHED = New,
        PENDING = New,
        Deleted = Removed
    }

    /// <summary>
    /// Underscored names such as _blank_ stand for an empty value, since enum members need a name.
    /// </summary>
    public enum Copy_Status
    {
        _blank_,
        Copy,
        Changed,
        New,
        NONE = _blank_,
        UPDATED = Changed,
        Original = New,
        Original_Unit_of_Copy = New,
        Deleted,
        Inserted
    }

    public enum Transmission_Status
    {
        _blank_,
        Manually,
        InProgress,
        Received,
        Error,
        Success = Received,
        Succeeded = Received,
        Failed = Error,
        Definite,
        Afgemeld_bij_magazijnmeester
    }

    /// <summary>
    /// Order here differs from TransitStatus, so convert by name, not by number.
    /// </summary>
    public enum MarkerState
    {
        ReportedAsNew,
        InProgress,
        Done,
        InspectedNegative,
        InspectedPositive,
        Removed,
        ToBeInspected,
        Lost,
        Deviation = InspectedNegative,
        Ok = InspectedPositive,
        full = Done,
        RECOVER = InProgress,
        Transit = InProgress,
        Placed = ReportedAsNew,
        NotFound = ReportedAsNew,
        Scrapped = Removed,
        LOST = Lost,
        Missing = Lost
    }

    /// <summary>
    /// Main plans cannot be split or copied to service orders; Detail plans can be split.
    /// </summary>
    public enum PlanType
    {
        /// <summary>
        /// Een hoofdplanning is is het soort planningsdocument dat wordt gebruikt bij het maken van een externe planning. Het bevat het personeel,
        /// de werken, de periodes en de looptijden. De tabel Urenbalans is gevuld met op de inhuurcontracten afgesproken uren, die worden getoond als
        /// Maximale plan- en daguren. Wanneer het vaste tijden betreft dan worden deze ook getoond. In een hoofdplanning mag niet worden opgedeeld. De hoofdplanning
        /// wordt niet getoond voor de medewerkers en kan ook niet worden gekopieerd naar Service Orders.
        /// 
        /// Tip: gebruik deze planningsvorm in het geval u al grof wil gaan plannen, zonder dat u bezig wil zijn met de weken en de dagen in een werk.
        /// </summary>
        Main,
        /// <summary>
        /// Het detailplanningsdocument is het soort document dat in de planningsfase nodig is om een exacte invulling aan een hoofd- of een voorlopige planning te geven.
        /// In een detailplanning kan worden opgedeeld. In onderstaand schema ziet u dat een plankaart dat uit 30 dagen bestaat, wordt verdeeld in 13 regels.
        /// </summary>
        Detail
    }

    /// <summary>
    /// Values act as bit flags: Combined is 0x03, Assigned 0x01 and Revised 0x02 together.
    /// </summary>
    public enum PlanState
    {
        /// <summary>
        /// Nog niet ingepland
        /// </summary>
        New = 0x00,
        /// <summary>
        /// Ingepland
        /// </summary>
        Assigned = 0x01,
        /// <summary>
        /// Revisie
        /// </summary>
        Revised = 0x02,
        /// <summary>
        /// Is combinatie van 'Gepland' en 'Revisie'
        /// </summary>
        Combined = 0x03
    }

    /// <summary>
    /// Member order sets the numeric values; inserting a member shifts all later ones.
    /// </summary>
    public enum TransitStatus
    {
        _blank_,
        /// <summary>
        /// Not_Ready
        /// </summary>
        Not_Ready,
        /// <summary>
        /// InspectedNegative
        /// </summary>
        InspectedNegative,
        /// <summary>
        /// Done
        /// </summary>
        Finished,
        /// <summary>
        /// Cancelled
        /// </summary>
        Cancelled,
        /// <summary>
        /// InspectedPositive
        /// </summary>
        InspectedPositive,
        /// <summary>
        /// ToBeInspected
        /// </summary>
        ToBeInspected,
        /// <summary>
        /// ReportedAsNew
        /// </summary>
        ReportedAsNew,
        Blank = _blank_,
        Init = _blank_,
        NotReady = Not_Ready,
        InProgress = Not_Ready,
        Open = Not_Ready,
        Concept = Not_Ready,
        Changedrawing = Not_Ready,
        ToAssemble = Not_Ready,
        NegativeInspection = InspectedNegative,
        Inspection = InspectedNegative,
        Ready = Finished,
        Completed = Finished,
        Delivered = Finished,
        CLOSED = Finished,
        Assembled = Finished,
        PositiveInspection = InspectedPositive,
        ToInspect = ToBeInspected,
        WaitingForTransitLeader = ToBeInspected,
        Idle = ToBeInspected,
        New = ReportedAsNew,
        NEW = ReportedAsNew,
        Registration = ReportedAsNew
    }

    /// <summary>
    /// Numeric values follow declaration order, Open being 0.
    /// </summary>
    public enum WorkSheetStatus
    {
        /// <summary>
        /// Open
        /// </summary>
        Open,
        /// <summary>
        /// Costs_Processed
        /// </summary>
        Costs_Processed,
        /// <summary>
        /// Revenue_Processed
        /// </summary>
        Revenue_Processed,
        /// <summary>
        /// Completed
        /// </summary>
        Completed,
        /// <summary>
        /// On_Hold
        /// </summary>
        On_Hold,
        /// <summary>
        /// Cancelled
        /// </summary>
        Cancelled,
        Created = Open,
        InProgress = Open,
        Ongoing = Open
    }

    /// <summary>
    /// Like LocalRecordStatus, but RemoteUpdated marks a change made on the server.
    /// </summary>
    public enum SyncStatus
    {
        Unchanged,
        New,
        Modified,
        Removed,
        RemoteUpdated,
        LocalOnly,
        Saved = Unchanged,
        Synced = Unchanged,
        Synchronized = Unchanged,
        SENT = Unchanged,
        None = Unchanged,
        Green = Unchanged,
        LocalNew = New,
        Added = New,
        Waiting = New,
        NEW = New,
        NOT_SENT = New,
        NewLocalOnly = New,
        NotSynced = New,
        Desynced = New,
        ToSync = New,
        UNSYNCED = New,
        NeedsToBeSynced = New,
        NEEDS_SEND = New,
        LocalUpdated = Modified,
        ModifiedLocalOnly = Modified,
        Changed = Modified,
        EditSynced = Modified,
        Dirty = Modified,
        Pending = Modified
    }

    public enum Price_Book_Type
    {
        Internal,
        Customer
    }

    public enum WorksheetType
    {
        Construction,
        Survey,
        DYNAMIC = Survey
    }

    /// <summary>
    /// Factor means login needs the second step with pincode.
    /// </summary>
    public enum LoginMode
    {
        Direct,
        Factor
    }
}
