// Stand-in for iText 7 (iText.Signatures): the signature fields of a PDF are read with PDFsharp and their CMS is checked with BouncyCastle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using iText.Kernel.Pdf;

namespace iText.Signatures
{
    public class SignatureUtil
    {
        readonly PdfDocument document;
        public SignatureUtil(PdfDocument document) { this.document = document; }

        IEnumerable<PdfSharp.Pdf.PdfDictionary> SignedFields()
        {
            var fields = document.Doc.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetArray("/Fields");
            for (int i = 0; i < (fields?.Elements.Count ?? 0); i++)
            {
                var field = fields.Elements.GetDictionary(i);
                if (field.Elements.GetName("/FT") == "/Sig" && field.Elements.GetDictionary("/V") != null) yield return field;
            }
        }

        public IList<string> GetSignatureNames() => SignedFields().Select(f => f.Elements.GetString("/T")).ToList();

        PdfSharp.Pdf.PdfDictionary Signature(string name) => SignedFields().First(f => f.Elements.GetString("/T") == name).Elements.GetDictionary("/V");

        public PdfPKCS7 ReadSignatureData(string signatureFieldName)
        {
            var signature = Signature(signatureFieldName);
            var range = signature.Elements.GetArray("/ByteRange");
            return new PdfPKCS7(document.Bytes, Enumerable.Range(0, 4).Select(i => range.Elements.GetInteger(i)).ToArray(), signature.Elements.GetDateTime("/M", DateTime.MinValue));
        }

        // True when the signature's /ByteRange ends where the file ends: nothing was added after it.
        public bool SignatureCoversWholeDocument(string name)
        {
            var range = Signature(name).Elements.GetArray("/ByteRange");
            return range.Elements.GetInteger(2) + range.Elements.GetInteger(3) == document.Bytes.Length;
        }
    }

    /// <summary>The detached CMS of a signature, over the bytes of its /ByteRange; /Contents is the hex string between the two ranges.</summary>
    public class PdfPKCS7
    {
        readonly SignerInformation signer;
        readonly X509Certificate certificate;
        readonly DateTime declaredDate;

        // declaredDate: the /M date of the signature dictionary (UTC), for a CMS without a signing time.
        internal PdfPKCS7(byte[] file, int[] range, DateTime declaredDate)
        {
            this.declaredDate = declaredDate;
            var signed = new byte[range[1] + range[3]];
            Array.Copy(file, range[0], signed, 0, range[1]);
            Array.Copy(file, range[2], signed, range[1], range[3]);
            var contents = Hex.Decode(Encoding.ASCII.GetString(file, range[0] + range[1] + 1, range[2] - range[0] - range[1] - 2));
            var cms = new CmsSignedData(new CmsProcessableByteArray(signed), contents);
            signer = cms.GetSignerInfos().GetSigners().First();
            certificate = cms.GetCertificates().EnumerateMatches(signer.SignerID).First();
        }

        public X509Certificate GetSigningCertificate() => certificate;

        public DateTime GetSignDate()
        {
            var time = signer.SignedAttributes?[CmsAttributes.SigningTime];
            return (time == null ? declaredDate : Time.GetInstance(time.AttrValues[0]).ToDateTime()).ToLocalTime();
        }

        public bool VerifySignatureIntegrityAndAuthenticity()
        {
            try { return signer.Verify(certificate); }
            catch (CmsException) { return false; }
        }
    }
}
