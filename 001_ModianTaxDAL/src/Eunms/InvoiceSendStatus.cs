namespace Modian.Tax.Eunms
{
    /// <summary>
    /// The data layer and the program name the same statuses differently; each pair is one value.
    /// </summary>
    public enum InvoiceSendStatus
    {
        PreDraft = 1,
        NotSend = PreDraft,
        FirstSend = 2,
        Sent = FirstSend,
        SuccessSend = 3,
        Failed = 4,
        SendError = Failed,
        Unsuccessfully = 5,
        ErrorReceived = Unsuccessfully,
    }
}
