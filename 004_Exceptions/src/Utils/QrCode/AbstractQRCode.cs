/*
 * Base for QR renderers that hold optional QRCodeData. Dispose frees and clears it, so repeated
 * calls do nothing and new data can be set afterwards.
 */
namespace JaldaTo.Utils.QrCode;

public abstract class AbstractQRCode
{
    protected QRCodeData? QrCodeData { get; set; }

    protected AbstractQRCode() { }

    protected AbstractQRCode(QRCodeData data)
    {
        QrCodeData = data;
    }

    public virtual void SetQRCodeData(QRCodeData data)
    {
        QrCodeData = data;
    }
        
    public void Dispose()
    {
        QrCodeData?.Dispose();
        QrCodeData = null;
    }
}
