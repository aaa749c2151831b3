// Stand-in for the OPC UA .NET stack (not served here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Opc.Ua
{
    public enum UserTokenType { Anonymous, UserName, Certificate }

    public class UserTokenPolicy
    {
        public UserTokenType TokenType { get; set; }
    }

    public class ServerConfiguration
    {
        public List<UserTokenPolicy> UserTokenPolicies { get; set; } = new List<UserTokenPolicy>();
    }

    public class CertificateStoreIdentifier
    {
        public string StorePath { get; set; }
    }

    public class CertificateTrustList : CertificateStoreIdentifier { }

    public class SecurityConfiguration
    {
        public CertificateTrustList TrustedUserCertificates { get; set; }
        public CertificateTrustList UserIssuerCertificates { get; set; }
        public CertificateStoreIdentifier RejectedCertificateStore { get; set; }
    }

    public class ApplicationConfiguration
    {
        public ServerConfiguration ServerConfiguration { get; set; } = new ServerConfiguration();
        public SecurityConfiguration SecurityConfiguration { get; set; } = new SecurityConfiguration();
    }

    public interface ICertificateValidator
    {
        void Validate(X509Certificate2 certificate);
    }

    /// <summary>Trusts a certificate when a .der file with its thumbprint lies in the trusted folder.</summary>
    public class CertificateValidator : ICertificateValidator
    {
        private CertificateTrustList m_trusted;

        public bool RejectSHA1SignedCertificates { get; set; } = true;

        /// <summary>
        /// This stub ignores the configuration and returns at once, unlike the stack's validator,
        /// which loads its trust lists from it.
        /// </summary>
        public Task Update(SecurityConfiguration configuration) => Task.CompletedTask;

        /// <summary>
        /// Only the trusted list is kept here. The stack's validator also uses the issuer list and
        /// the rejected store, which this stub ignores.
        /// </summary>
        public void Update(CertificateTrustList issuers, CertificateTrustList trusted, CertificateStoreIdentifier rejected)
        {
            m_trusted = trusted;
        }

        public ICertificateValidator GetChannelValidator() => this;

        /// <summary>
        /// This stub only checks for a .der file with the same thumbprint, a SHA-1 signature and
        /// the key usage. Unlike the stack, it builds no issuer chain and checks no validity dates.
        /// </summary>
        public void Validate(X509Certificate2 certificate)
        {
            var folder = new DirectoryInfo(m_trusted?.StorePath ?? ".");
            bool trusted = folder.Exists && folder.GetFiles("*.der").Any(f =>
                X509CertificateLoader.LoadCertificateFromFile(f.FullName).Thumbprint == certificate.Thumbprint);
            if (!trusted || RejectSHA1SignedCertificates && certificate.SignatureAlgorithm.FriendlyName.StartsWith("sha1"))
                throw new ServiceResultException(StatusCodes.BadCertificateUntrusted, "Certificate is not trusted.");
            var usage = certificate.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
            if (usage != null && (usage.KeyUsages & X509KeyUsageFlags.DigitalSignature) == 0)
                throw new ServiceResultException(StatusCodes.BadCertificateUseNotAllowed, "Certificate may not sign.");
        }
    }

    public abstract class UserIdentityToken { }

    public class UserNameIdentityToken : UserIdentityToken
    {
        public string UserName { get; set; }
        public string DecryptedPassword { get; set; }
    }

    public class X509IdentityToken : UserIdentityToken
    {
        public X509Certificate2 Certificate { get; set; }
    }

    public class UserIdentity
    {
        public UserIdentity(UserNameIdentityToken token) { DisplayName = token.UserName; }
        public UserIdentity(X509IdentityToken token) { DisplayName = token.Certificate.Subject; }
        public string DisplayName { get; }
    }

    public class TranslationInfo
    {
        public TranslationInfo(string key, string locale, string text, params object[] args)
        {
            Key = key;
            Locale = locale;
            Text = string.Format(text, args);
        }
        public string Key { get; }
        public string Locale { get; }
        public string Text { get; }
    }

    public class LocalizedText
    {
        public LocalizedText(TranslationInfo info) : this(info.Text) { }
        public LocalizedText(string text) { Text = text; }
        public string Text { get; }
        public static implicit operator LocalizedText(string text) => new LocalizedText(text);
    }

    public readonly record struct StatusCode(uint Code)
    {
        public static implicit operator StatusCode(uint code) => new StatusCode(code);
    }

    public static class StatusCodes
    {
        public const uint BadCertificateUseNotAllowed = 0x80180000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadIdentityTokenInvalid = 0x80200000;
        public const uint BadIdentityTokenRejected = 0x80210000;
    }

    public class ServiceResult
    {
        public ServiceResult(StatusCode code, string symbolicId, string namespaceUri, LocalizedText text)
        {
            StatusCode = code;
            SymbolicId = symbolicId;
            NamespaceUri = namespaceUri;
            LocalizedText = text;
        }
        public StatusCode StatusCode { get; }
        public string SymbolicId { get; }
        public string NamespaceUri { get; }
        public LocalizedText LocalizedText { get; }
        public override string ToString() => SymbolicId + ": " + LocalizedText?.Text;
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(uint code, string message) : base(message) { StatusCode = code; }
        public ServiceResultException(ServiceResult result) : base(result.ToString()) { StatusCode = result.StatusCode.Code; }
        public uint StatusCode { get; }
    }

    /// <summary>Version facts of the assembly that calls these methods.</summary>
    public static class Utils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAssemblySoftwareVersion() => Assembly.GetCallingAssembly().GetName().Version.ToString();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAssemblyBuildNumber() => Assembly.GetCallingAssembly().GetName().Version.Build.ToString();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetAssemblyTimestamp() => File.GetLastWriteTimeUtc(Assembly.GetCallingAssembly().Location);
    }
}
