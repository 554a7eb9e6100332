// Заменитель атрибута XmlComments библиотеки WCFExtrasPlus: помещает описания операций контракта
// (атрибут Description на методе операции) в документацию WSDL (элементы wsdl:documentation).
using System;
using System.ComponentModel;
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WCFExtrasPlus.Wsdl.Documentation
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class XmlCommentsAttribute : Attribute, IContractBehavior, IWsdlExportExtension
    {
        public void ExportContract(WsdlExporter exporter, WsdlContractConversionContext context)
        {
            foreach (OperationDescription operation in context.Contract.Operations)
            {
                // Text comes only from a Description attribute on the synchronous method, whereas
                // WCFExtrasPlus takes it from the XML documentation comments of the code.
                var description = operation.SyncMethod?.GetCustomAttribute<DescriptionAttribute>();
                if (description != null)
                {
                    context.GetOperation(operation).Documentation = description.Description;
                }
            }
        }

        public void ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context)
        {
        }

        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }
    }
}
