namespace CommsModel
{
    /// <summary>
    /// task results
    /// </summary>
    internal enum CommsTaskResult { PASS, FAIL, CANCELED }
}
