/*
 * Declares managed views of COM interfaces from a signature library, used to verify a binary
 * signature and read the outcome. A caller passes the signature bytes and the setBaixarLCR,
 * setUsarInternet and setUsarDataDeclaradaSeExistir options to IVerificador, then calls verificar.
 * Its result lists per-signature statuses by position, with a count. Each signature status leads
 * to certificate, chain and timestamp statuses and, recursively, to countersignatures. Method
 * bodies live in the COM server, and InternalCall routes each call through the runtime's interop
 * layer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BRySignerCAdESCOMLib
{
    /// <summary>
    /// ComImport with Guid and TypeIdentifier lets the runtime treat this interface as equivalent
    /// to any type declared with the same GUID, so the identifier must match the COM interface
    /// exactly.
    /// </summary>
    [ComImport, Guid("2E68EE69-8DE9-4865-B18C-30EA949B594D"), TypeIdentifier]
    public interface IStatusVerificacao
    {
        /// <summary>
        /// Each DispId must match the COM server's dispatch identifier, because late-bound callers
        /// locate the member by that number.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int containsError();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        BRyException getError();

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        StatusAssinatura getStatusAssinatura([In] int posicao);

        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int getStatusAssinaturasSize();
    }

    [ComImport, Guid("397E87D9-D38D-4167-892F-6405459DA336"), TypeIdentifier]
    public interface IStatusCertificado
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getErrorDescricao();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getDataRevogacao();

        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        certificado getCertificado();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        int containsError();

        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int isRevogado();
    }

    [ComImport, Guid("DC6D0FAE-5D4A-4C53-80E6-4F95076C2375"), TypeIdentifier]
    public interface IStatusAssinatura
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int isIntegra();

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        statusCertificado getStatusCertificado();

        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        statusCadeia getStatusCadeia();

        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        statusCarimbo getStatusCarimbo([In] int posicao);

        /// <summary>
        /// Returns another StatusAssinatura, so countersignatures can be walked with the same
        /// members as the top-level signature, paired with getStatusContraAssinaturasSize.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        StatusAssinatura getStatusContraAssinatura([In] int posicao);

        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string getDataAssinatura();

        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        BRyException getError();

        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int containsError();

        [DispId(28)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int getStatusContraAssinaturasSize();

    }

    [ComImport, Guid("0C9A50B8-42FB-4B6E-93A2-8DF3DCB9DC73"), TypeIdentifier]
    public interface IVerificador
    {
        /// <summary>
        /// Runs the verification with whatever the setters supplied and returns the aggregate
        /// status object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        StatusVerificacao verificar();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void setBaixarLCR([In] int baixar);

        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void setAssinatura_binario([In] Array assinatura);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        void setUsarInternet([In] int usarInternet);
        
        [DispId(17)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void setUsarDataDeclaradaSeExistir([In] int usarDataDeclarada);
    }

    [ComImport, Guid("667222AF-90B6-4121-9503-93F489548325"), TypeIdentifier]
    public interface IUtilCades
    {
        /// <summary>
        /// Hashes dados with the algorithm chosen by the integer algHash and returns the digest as
        /// an Array; the COM server defines what each algHash value means.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        Array calcularHash([In] Array dados, [In] int algHash);
    }

}
