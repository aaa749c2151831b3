/*
 * Runs the OPC UA server on the OPC Foundation StandardServer base, serving nodes through
 * CustomNodeManager2 and checking client identities. During start-up, OnServerStarting builds a
 * validator for X509 user certificates, and OnServerStarted attaches
 * SessionManager_ImpersonateUser to session impersonation. User-name tokens are then checked
 * against the user table through UserManager, and certificate tokens through that validator. A
 * rejected identity is thrown as a ServiceResultException carrying BadIdentityTokenRejected or
 * BadIdentityTokenInvalid.
 */
using Easy.OPC.UA.Common;
using Easy.OPC.UA.Entity;
using Easy.OPC.UA.Manager;
using Opc.Ua;
using Opc.Ua.Server;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Easy.OPC.UA.Server
{
    public class SampleServer : StandardServer
    {
        /// <summary>
        /// Writes the start and stop notices and each accepted identity.
        /// </summary>
        Log _log = new Log();

        /// <summary>
        /// Stays null unless a Certificate token policy exists and both the trusted-user and
        /// user-issuer lists are configured.
        /// </summary>
        private ICertificateValidator m_certificateValidator;

        /// <summary>
        /// Called before the server is started.
        /// </summary>
        /// <param name="configuration">获取应用程序配置文件对象.</param>
        protected override void OnServerStarting(ApplicationConfiguration configuration)
        {
            _log.Info("OPC UA服务正在启动....");            
            base.OnServerStarting(configuration);
            // Must run before a certificate token arrives, because VerifyCertificate calls through
            // m_certificateValidator.
            CreateUserIdentityValidators(configuration);
        }

        /// <summary>
        ///启动服务器时调用
        /// </summary>
        /// <param name="server">内部服务器.</param>
        protected override void OnServerStarted(IServerInternal server)
        {  
            // The base start-up runs first; after the next line, every impersonation event raised
            // by the session manager goes through SessionManager_ImpersonateUser.
            base.OnServerStarted(server);            

            // 注册用于验证用户身份的验证委托.            
            server.SessionManager.ImpersonateUser += new ImpersonateEventHandler(SessionManager_ImpersonateUser);
        }

        /// <summary>
        /// 服务停止时调用
        /// </summary>
        protected override void OnServerStopping()
        {
            _log.Info("opc ua服务正在停止....");                             
            base.OnServerStopping();
        }


        protected override MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {           
            // create master node manager.
            List<INodeManager> nodeManagers = new List<INodeManager> {
                new CustomNodeManager2(server)
            };
            // CustomNodeManager2 is the only node manager passed in here.
            return new MasterNodeManager(server, configuration, null, nodeManagers.ToArray());
        }

      
        protected override void OnNodeManagerStarted(IServerInternal server)
        {                      
            base.OnNodeManagerStarted(server);
        }

        #region 验证方法
        /// <summary>
        /// 加载服务端程序的属性.
        /// </summary>
        protected override ServerProperties LoadServerProperties()
        {
          // Name and product values come from literals; version, build number and build date are
          // read from the assembly.
          return  new ServerProperties
            {
                ManufacturerName = "Easy.OPU.UA",
                ProductName = "Easy UPC UA Server",             
                ProductUri = "http://opcfoundation.org/UA/Samples/v1.0",
                SoftwareVersion = Utils.GetAssemblySoftwareVersion(),
                BuildNumber = Utils.GetAssemblyBuildNumber(),
                BuildDate = Utils.GetAssemblyTimestamp()
            };         
        }



        /// <summary>
        /// 创建验证器,用于验证用户名和密码和X509证书以允许客户端连接到服务器
        /// </summary>
        private void CreateUserIdentityValidators(ApplicationConfiguration configuration)
        {
            // Only Certificate policies build a validator. If there are several, each one
            // overwrites m_certificateValidator, and the last one is kept.
            for (int ii = 0; ii < configuration.ServerConfiguration.UserTokenPolicies.Count; ii++)
            {
                if (configuration.ServerConfiguration.UserTokenPolicies[ii].TokenType == UserTokenType.Certificate)
                {
                    if (configuration.SecurityConfiguration.TrustedUserCertificates == null ||
                        configuration.SecurityConfiguration.UserIssuerCertificates == null)
                    {
                        // no need to continue because the server will refuse to start if
                        // this variable is not defined. This is checked by the
                        // ApplicationConfiguration.Validate() method called when the
                        // application starts.
                        continue;
                    }

                    // create the certificate validator.
                    var certificateValidator = new CertificateValidator();

                    // Blocks on the asynchronous load of the application's security settings. The
                    // next call then adds the user issuer and trusted user stores, so user
                    // certificates are checked against those lists.
                    certificateValidator.Update(configuration.SecurityConfiguration).Wait();

                    // update the validator with the additional certificates.
                    certificateValidator.Update(
                        configuration.SecurityConfiguration.UserIssuerCertificates,
                        configuration.SecurityConfiguration.TrustedUserCertificates,
                        configuration.SecurityConfiguration.RejectedCertificateStore);
                    // Accepts user certificates signed with SHA-1.
                    certificateValidator.RejectSHA1SignedCertificates = false;
                    // Keeps the validator interface that VerifyCertificate later calls.
                    m_certificateValidator = certificateValidator.GetChannelValidator();
                }
            }
        }

        /// <summary>
        /// 验证用户身份
        /// </summary>
        private void SessionManager_ImpersonateUser(Session session, ImpersonateEventArgs args)
        {
            // Token types other than UserName and Certificate, such as Anonymous, pass both checks
            // below and return with args.Identity left unset.
            _log.Info(args.UserTokenPolicy.TokenType + "验证方式....");

            // 密码验证
            if (args.UserTokenPolicy.TokenType == UserTokenType.UserName)
            {
                // The branch is chosen by the policy's token type, and the cast assumes the token
                // matches it.
                UserNameIdentityToken userNameToken = args.NewIdentity as UserNameIdentityToken;

                // 验证密码
                VerifyPassword(userNameToken.UserName, userNameToken.DecryptedPassword);

                // 鉴定用户
                args.Identity = new UserIdentity(userNameToken);
                // Reached only when VerifyPassword did not throw. A rejection leaves this handler
                // as its ServiceResultException.
                _log.Info("UserName Token Accepted: " + args.Identity.DisplayName);
                return;
            }

            // 证书验证
            if (args.UserTokenPolicy.TokenType == UserTokenType.Certificate)
            {
                X509IdentityToken x509Token = args.NewIdentity as X509IdentityToken;

                // 验证证书
                VerifyCertificate(x509Token.Certificate);

                // 鉴定用户.
                args.Identity = new UserIdentity(x509Token);
                // Reached only when VerifyCertificate did not throw.
                _log.Info("X509 Token Accepted: " + args.Identity.DisplayName);
                return;
            }
        }

        /// <summary>
        /// 验证密码
        /// </summary>
        private void VerifyPassword(string userName, string password)
        {
            // A null or empty password is rejected before any database lookup, with localized text
            // naming the user.
            if (String.IsNullOrEmpty(password))
            {
                TranslationInfo info = new TranslationInfo(
                   "InvalidPassword",
                   "en-US",
                   "Specified password is not valid for user '{0}'.",
                   userName);

                throw new ServiceResultException(new ServiceResult(
                    StatusCodes.BadIdentityTokenRejected,
                    "InvalidPassword",
                    "http://opcfoundation.org/UA/Sample/",
                    new LocalizedText(info)));
            }

            UserManager mgr = new UserManager();
            // Validate hashes the candidate with each stored salt for this name. An unknown user
            // and a wrong password get the same message.
            if (!mgr.Validate(new User() { Name=userName,Password=password}))
            {
                throw new ServiceResultException(new ServiceResult(
                    StatusCodes.BadIdentityTokenRejected,
                    "InvalidPassword",
                    "http://opcfoundation.org/UA/Sample/",
                    "用户名或密码不正确"));
            }
        }

        /// <summary>
        /// 验证证书
        /// </summary>
        private void VerifyCertificate(X509Certificate2 certificate)
        {
            try
            {
                // Any exception thrown here counts as rejection and is translated below.
                m_certificateValidator.Validate(certificate);
            }
            catch (Exception e)
            {
                TranslationInfo info = null;
                StatusCode result = StatusCodes.BadIdentityTokenRejected;
                ServiceResultException se = e as ServiceResultException;

                // Only BadCertificateUseNotAllowed becomes BadIdentityTokenInvalid with
                // InvalidCertificate text. Every other failure, including exceptions that are not
                // ServiceResultException, keeps BadIdentityTokenRejected with UntrustedCertificate
                // text.
                if (se != null && se.StatusCode == StatusCodes.BadCertificateUseNotAllowed)
                {
                    info = new TranslationInfo(
                        "InvalidCertificate",
                        "en-US",
                        "'{0}' is an invalid user certificate.",
                        certificate.Subject);

                    result = StatusCodes.BadIdentityTokenInvalid;
                }
                else
                {
                    info = new TranslationInfo(
                        "UntrustedCertificate",
                        "en-US",
                        "'{0}' 不是信任的用户证书.",
                        certificate.Subject);
                }

                // 创建一个 service result.
                throw new ServiceResultException(new ServiceResult(
                    result,
                    info.Key,
                    "http://opcfoundation.org/UA/Sample/",
                    new LocalizedText(info)));
            }
        }
        #endregion
    }
}
