using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace Velderen.Communications.DirectoryWS
{
    /// <summary>
    /// SOAP client of the central directory web service (document/literal, wrapped parameters).
    /// The address comes from the setting it_velderen_dicom_DirectoryWS_DirectoryWS unless Url is set.
    /// </summary>
    [WebServiceBinding(Name = "ServiceSoap", Namespace = Service.Namespace)]
    public class Service : SoapHttpClientProtocol
    {
        /// <summary>
        /// Serves as both the XmlType namespace of every Dto class and the prefix of every
        /// SOAPAction. Changing it alters all calls and all type mappings at once.
        /// </summary>
        public const string Namespace = "http://velderen.it/dicom/DirectoryWS";

        /// <summary>
        /// The address is read from settings only here. Assign Url after construction to call
        /// another service.
        /// </summary>
        public Service()
        {
            this.Url = Properties.Settings.Default.it_velderen_dicom_DirectoryWS_DirectoryWS;
        }

        /// <summary>
        /// The SOAPAction is Namespace + "/" + the method name. With wrapped literal parameters,
        /// each parameter name becomes a request element name, so renaming "name" changes the
        /// message the service receives.
        /// </summary>
        [SoapDocumentMethod(Namespace + "/GetNode", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DtoNode GetNode(string name)
        {
            // Invoke looks up this method by the name given, which must equal the C# method name.
            // Element 0 of the result array is the return value.
            return (DtoNode)this.Invoke("GetNode", new object[] { name })[0];
        }

        /// <summary>
        /// The node id travels as text, not as a Guid element.
        /// </summary>
        [SoapDocumentMethod(Namespace + "/GetNodeEndpoints", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DtoEndpoint[] GetNodeEndpoints(string nodeId)
        {
            return (DtoEndpoint[])this.Invoke("GetNodeEndpoints", new object[] { nodeId })[0];
        }

        [SoapDocumentMethod(Namespace + "/GetItemAliases", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] GetItemAliases(string itemIdOrName)
        {
            return (string[])this.Invoke("GetItemAliases", new object[] { itemIdOrName })[0];
        }

        [SoapDocumentMethod(Namespace + "/GetAllNodes", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DtoNode[] GetAllNodes()
        {
            // The request carries no parameters but is still wrapped in a GetAllNodes element.
            return (DtoNode[])this.Invoke("GetAllNodes", new object[0])[0];
        }

        [SoapDocumentMethod(Namespace + "/GetChildNodes", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DtoNode[] GetChildNodes(string parentGroup)
        {
            return (DtoNode[])this.Invoke("GetChildNodes", new object[] { parentGroup })[0];
        }

        [SoapDocumentMethod(Namespace + "/GetDescendantNodes", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DtoNode[] GetDescendantNodes(string parentGroup)
        {
            return (DtoNode[])this.Invoke("GetDescendantNodes", new object[] { parentGroup })[0];
        }

        [SoapDocumentMethod(Namespace + "/GetNodeParentGroups", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] GetNodeParentGroups(string nodeName)
        {
            return (string[])this.Invoke("GetNodeParentGroups", new object[] { nodeName })[0];
        }

        /// <summary>
        /// The configuration comes back as raw XML, left for the caller to interpret. With inherit,
        /// the service may also consult the item's parents.
        /// </summary>
        [SoapDocumentMethod(Namespace + "/GetItemConfiguration", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetItemConfiguration(string itemIdOrName, string configKey, bool inherit)
        {
            return (XmlNode)this.Invoke("GetItemConfiguration", new object[] { itemIdOrName, configKey, inherit })[0];
        }

        [SoapDocumentMethod(Namespace + "/GetAllConfigurations", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode[] GetAllConfigurations(string itemIdOrName, string configKey)
        {
            return (XmlNode[])this.Invoke("GetAllConfigurations", new object[] { itemIdOrName, configKey })[0];
        }

        /// <summary>
        /// The Guid parameter is serialized as a Guid element.
        /// </summary>
        [SoapDocumentMethod(Namespace + "/GetDataFlowById", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DtoDataFlow GetDataFlowById(Guid flowId)
        {
            return (DtoDataFlow)this.Invoke("GetDataFlowById", new object[] { flowId })[0];
        }

        [SoapDocumentMethod(Namespace + "/UpdateNodeStatus", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool UpdateNodeStatus(DtoNodeStatus nodeStatus)
        {
            // The result is unboxed to bool; the response must carry a value.
            return (bool)this.Invoke("UpdateNodeStatus", new object[] { nodeStatus })[0];
        }

        [SoapDocumentMethod(Namespace + "/IsNodeParticipantInFlow", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool IsNodeParticipantInFlow(string nodeIdOrName, Guid flowId)
        {
            return (bool)this.Invoke("IsNodeParticipantInFlow", new object[] { nodeIdOrName, flowId })[0];
        }

        [SoapDocumentMethod(Namespace + "/GetAs2Configuration", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DtoAs2Configuration GetAs2Configuration()
        {
            return (DtoAs2Configuration)this.Invoke("GetAs2Configuration", new object[0])[0];
        }

        [SoapDocumentMethod(Namespace + "/GetParameter", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DtoParameter GetParameter(string code)
        {
            return (DtoParameter)this.Invoke("GetParameter", new object[] { code })[0];
        }

        [SoapDocumentMethod(Namespace + "/CreateInstallCampaign", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int CreateInstallCampaign(string installerFile, string group)
        {
            // The result is unboxed to int; the response must carry a value.
            return (int)this.Invoke("CreateInstallCampaign", new object[] { installerFile, group })[0];
        }
    }
}
