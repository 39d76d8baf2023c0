using System;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SOLVARIO.Core.PdService
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "ActivationResult", Namespace = "http://schemas.datacontract.org/2004/07/ValteVikData")]
    public enum ActivationResult : int
    {
        [EnumMember]
        Success = 0,
        [EnumMember]
        ServerFailedToProcess = 1,
        [EnumMember]
        ActivationPeriodExpired = 2,
        [EnumMember]
        MaxActivationsExpired = 3,
        [EnumMember]
        NoKey = 4,
        [EnumMember]
        NoCustomer = 5,
        [EnumMember]
        WrongEmail = 6,
        [EnumMember]
        DatabaseError = 7,
        [EnumMember]
        BadKeyEmailCombo = 8,
    }
}

namespace SOLVARIO.Core.PdService
{
    [ServiceContract(ConfigurationName = "PdService.IDocumentorService")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IDocumentorService
    {
        [OperationContract(Action = "http://tempuri.org/IDocumentorService/GetUpdateInfo", ReplyAction = "http://tempuri.org/IDocumentorService/GetUpdateInfoResponse")]
        UpdateInfo GetUpdateInfo(UpdateInfoRequest request);

        [OperationContract(Action = "http://tempuri.org/IDocumentorService/GetNewsInfo", ReplyAction = "http://tempuri.org/IDocumentorService/GetNewsInfoResponse")]
        NewsInfo GetNewsInfo(NewsInfoRequest request);

        [OperationContract(Action = "http://tempuri.org/IDocumentorService/GetActivationInfo", ReplyAction = "http://tempuri.org/IDocumentorService/GetActivationInfoResponse")]
        ActivationInfo GetActivationInfo(ActivationInfoRequest request);

        [OperationContract(Action = "http://tempuri.org/IDocumentorService/SendMail", ReplyAction = "http://tempuri.org/IDocumentorService/SendMailResponse")]
        MailSendResult SendMail(MailSendRequest request);
    }
}
