// Application settings of SOLVARIO.Outputs (the Settings.settings designer class): the Confluence SOAP service address.
namespace SOLVARIO.Outputs.Properties {
    using System.Configuration;

    internal sealed partial class Settings : ApplicationSettingsBase {
        /// <summary>
        /// The Synchronized wrapper makes the shared instance safe to use from several threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Application scoped with only a getter, so it is read-only at run time. The default
        /// points at localhost.
        /// </summary>
        [ApplicationScopedSetting, SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("http://localhost:8090/rpc/soap-axis/confluenceservice-v2")]
        public string ValteVik_Otp_com_atlassian_developer_ConfluenceSoapServiceService {
            get { return (string)this["ValteVik_Otp_com_atlassian_developer_ConfluenceSoapServiceService"]; }
        }
    }
}
