/// <summary>
/// Internal enums with explicit integer values, so code that stores or compares these numbers
/// relies on each value staying as written.
/// </summary>
internal enum ExecutionMode
{
    Synchronous = 0,
    Asynchronous = 1,
}

internal enum GatewayKind
{
    GlobeSMS = 1,
    Mobily = 2,
    MobiShastra = 3,
    ElBarid = 4,
    SmsGlobal = 5,
    MessageBird = 6,
    Mitto = 7,
    MittoV2 = 8,
    Altiria = 9,
    Grapevine = 10,
}

internal enum LicenseVersion
{
    Unspecified = 0,
    Version1 = 1,
}

/// <summary>
/// ExecutionStage and PluginStage use the same names with the same values 10, 20 and 40, so a cast
/// through int maps each member onto its namesake.
/// </summary>
internal enum ExecutionStage
{
    PreValidation = 10,
    PreOperation = 20,
    PostOperation = 40,
}

internal enum ActivityStatus
{
    Open = 1,
    Sent = 2,
    Sending = 936510000,
}

internal enum RegardingObjectType
{
    Contact = 1,
    Lead = 2,
    Account = 3,
}

internal enum TaskState
{
    Open = 0,
    Completed = 1,
    Canceled = 2,
    Scheduled = 3,
}

internal enum MessageDeliveryStatus
{
    Open = 1,
    Sent = 2,
    Canceled = 3,
    Scheduled = 4,
    PendingSend = 936510001,
    Failed = 936510003,
}

internal enum RecordState
{
    Active = 0,
    Inactive = 1,
}

/// <summary>
/// Members are declared out of numeric order, with Contact = 2 before Account = 1, so only the
/// explicit values count and moving a line changes nothing.
/// </summary>
internal enum RecipientType
{
    Contact = 2,
    Account = 1,
    Lead = 4,
    Regarding = 3,
}

internal enum PluginStage
{
    PreValidation = 10,
    PreOperation = 20,
    PostOperation = 40,
}
