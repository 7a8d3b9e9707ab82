// Сообщения операции NdsRequest2 (в Reference.cs их нет: файл обрезан), в том виде,
// в каком их даёт svcutil: запрос NdsRequest2 со списком NP (ИНН, КПП, дата) и ответ
// NdsResponse2 со списком NP и их состоянием (NdsResponse2NPState).
namespace CourierNETLib.FNSNDS {
    using System;
    using System.Xml.Serialization;

    [System.ServiceModel.MessageContractAttribute(WrapperName="NdsRequest2", WrapperNamespace="http://ws.evrenia/FNSNDSCAWS2/Request", IsWrapped=true)]
    public partial class NdsRequest2Request {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ws.evrenia/FNSNDSCAWS2/Request", Order=0)]
        [XmlElementAttribute("NP")]
        public NdsRequest2NP[] NP;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="NdsResponse2", WrapperNamespace="http://ws.evrenia/FNSNDSCAWS2/Response", IsWrapped=true)]
    public partial class NdsRequest2Response {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ws.evrenia/FNSNDSCAWS2/Response", Order=0)]
        [XmlElementAttribute("NP")]
        public NdsResponse2NP[] NP;
    }

    [Serializable]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://ws.evrenia/FNSNDSCAWS2/Request")]
    public partial class NdsRequest2NP {
        [XmlAttributeAttribute()] public string INN;
        [XmlAttributeAttribute()] public string KPP;
        [XmlAttributeAttribute()] public string DT;
    }

    [Serializable]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://ws.evrenia/FNSNDSCAWS2/Response")]
    public partial class NdsResponse2NP {
        [XmlAttributeAttribute()] public string INN;
        [XmlAttributeAttribute()] public string KPP;
        [XmlAttributeAttribute()] public string DT;
        [XmlAttributeAttribute()] public NdsResponse2NPState State;
    }
}
