namespace ylands.gui
{
    /// <summary>
    /// Whether feedback mail is sent to its server (feedback.smtpServer) over SSL.
    /// </summary>
    public class CvarFeedbackSmtpSsl : CvarBase<bool, CvarFeedbackSmtpSsl>
    {
        static CvarFeedbackSmtpSsl()
        {
            CvarBase<bool, CvarFeedbackSmtpSsl>.Setup("feedback.smtpSsl", true, false);
        }
    }
}
