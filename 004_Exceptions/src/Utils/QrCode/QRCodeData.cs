namespace JaldaTo.Utils.QrCode
{
    /// <summary>The data of a QR code, held and disposed by <see cref="AbstractQRCode"/>.</summary>
    public class QRCodeData : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
