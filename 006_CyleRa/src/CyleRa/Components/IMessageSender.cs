namespace CyleRa.Components
{
    /// <summary>
    /// Sender type of the MessagingCenter messages that components publish to pages
    /// (e.g. "STT": the text recognised by the speech-to-text component).
    /// </summary>
    public interface IMessageSender
    {
    }
}
