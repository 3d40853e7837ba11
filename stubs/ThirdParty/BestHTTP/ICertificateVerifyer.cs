// Stand-in for the certificate check hook of BestHTTP's bundled TLS (Org.BouncyCastle.Crypto.Tls.ICertificateVerifyer), which the BouncyCastle package itself lacks.
using System;
using Org.BouncyCastle.Asn1.X509;

namespace Org.BouncyCastle.Crypto.Tls
{
	public interface ICertificateVerifyer
	{
		bool IsValid(Uri serverUri, X509CertificateStructure[] certs);
	}
}
