using System.Runtime.Serialization;

namespace SOLVARIO.Core.PdService
{
    // Data contracts of IDocumentorService (the service is not called by the application).
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValteVikData")] public class UpdateInfoRequest { }
    /// <summary>
    /// Contracts without DataMember carry no data of their own.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValteVikData")] public class UpdateInfo { }
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValteVikData")] public class NewsInfoRequest { }
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValteVikData")] public class NewsInfo { }
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValteVikData")] public class ActivationInfoRequest { }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValteVikData")]
    public class ActivationInfo
    {
        /// <summary>
        /// The only serialized member. Its name is the element name on the wire.
        /// </summary>
        [DataMember] public ActivationResult Result { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValteVikData")] public class MailSendRequest { }
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ValteVikData")] public class MailSendResult { }
}
