// Stand-in for the SignGate toolkit's COM type library (SIGNGATETOOLKITLib interop assembly).
// It only declares the interop types that SecuCertToolGate uses; the real toolkit is a Windows COM
// server that is activated by CLSID at run time and is not rebuilt here.
// Its interface GUIDs are placeholders (and SecuTool carries the toolkit's CLSID as its IID), so against the
// real toolkit the cast in Program.cs would fail: on Windows SecuCertToolGate is built against the interop
// assembly that tlbimp makes from the installed toolkit's type library.
using System.Runtime.InteropServices;

namespace SIGNGATETOOLKITLib
{
    public enum CertFormat
    {
        SGCF_SIGN = 0,
    }

    [ComImport, Guid("6C3A7E6B-0F5A-4C2B-9D57-2E3B7D1A9F01"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CertData
    {
        string Serial { get; }
        string UserDN { get; }
    }

    [ComImport, Guid("6C3A7E6B-0F5A-4C2B-9D57-2E3B7D1A9F02"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface secuCert
    {
        CertData GetCert2(CertFormat format);
    }

    [ComImport, Guid("6C3A7E6B-0F5A-4C2B-9D57-2E3B7D1A9F03"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISecuTool
    {
        secuCert CertDialog2();
    }

    [ComImport, Guid("B789767A-4553-4F78-BA2F-D025C0E646B4"), CoClass(typeof(SecuToolClass))]
    public interface SecuTool : ISecuTool
    {
    }

    [ComImport, Guid("B789767A-4553-4F78-BA2F-D025C0E646B4"), ClassInterface(ClassInterfaceType.None)]
    public class SecuToolClass
    {
    }
}
