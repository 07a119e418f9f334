using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Builds the request a generated script hands to the client's settings provider: one
    /// &lt;siam&gt; document holding, in call order, the settings to read (get), to write (put)
    /// and the provider methods to run (exec, with their parameters). Each Create call adds one
    /// request, so several calls on one object give one combined document.
    /// </summary>
    public class MIKSiamXml
    {
        private readonly XmlDocument xmlDocument = new XmlDocument();
        private readonly XmlElement rootElement;
        private XmlElement lastExecElement;

        public MIKSiamXml()
        {
            rootElement = xmlDocument.CreateElement("siam");
            xmlDocument.AppendChild(rootElement);
        }

        /// <summary>Asks for the current value of the setting.</summary>
        public void CreateSiamGetXml(string propertyName)
        {
            AddRequest("get", propertyName);
        }

        /// <summary>Writes the setting's value; the type names the value's data type when given.</summary>
        public void CreateSiamPutXml(string propertyName, dynamic propertyValue, string propertyType = null)
        {
            XmlElement putElement = AddRequest("put", propertyName);
            SetAttribute(putElement, "type", propertyType);
            putElement.InnerText = ToText(propertyValue);
        }

        /// <summary>Writes the setting's value, authorised by the BIOS password when one is given.</summary>
        public void CreateSiamPutXmlWithPassword(string propertyName, dynamic propertyValue, string password)
        {
            XmlElement putElement = AddRequest("put", propertyName);
            SetAttribute(putElement, "password", password);
            putElement.InnerText = ToText(propertyValue);
        }

        /// <summary>
        /// Writes the setting's value as signed BIOS settings: each actual BIOS setting behind the
        /// feature setting goes with its value and its signed authorisation string, so the
        /// provider can apply them together and roll all back if one fails.
        /// </summary>
        public void CreateSiamPutXMLWithRollBack(Dictionary<string, List<authStringProperties>> settingAuthStringDictionary, string propertyName, dynamic propertyValue, string valueType)
        {
            XmlElement putElement = AddRequest("put", propertyName);
            putElement.SetAttribute("rollback", "true");
            SetAttribute(putElement, "type", valueType);
            putElement.SetAttribute("value", ToText(propertyValue));
            List<authStringProperties> authStrings;
            if (settingAuthStringDictionary != null && settingAuthStringDictionary.TryGetValue(propertyName, out authStrings))
            {
                foreach (authStringProperties authString in authStrings)
                {
                    XmlElement settingElement = xmlDocument.CreateElement("setting");
                    settingElement.SetAttribute("name", authString.actualBIOSName);
                    settingElement.SetAttribute("value", authString.actualBIOSValue);
                    settingElement.SetAttribute("auth", authString.authString);
                    putElement.AppendChild(settingElement);
                }
            }
        }

        /// <summary>Runs the provider method; parameters added next belong to it.</summary>
        public void CreateSiamExecXml(string methodName)
        {
            lastExecElement = xmlDocument.CreateElement("exec");
            lastExecElement.SetAttribute("method", methodName);
            rootElement.AppendChild(lastExecElement);
        }

        /// <summary>Adds a parameter to the method of the last CreateSiamExecXml call.</summary>
        public void CreateSiamExecXmlMethodParameter(string parameterName, dynamic parameterValue)
        {
            if (lastExecElement == null)
            {
                throw new InvalidOperationException("CreateSiamExecXml must be called before adding a method parameter");
            }
            XmlElement parameterElement = xmlDocument.CreateElement("param");
            parameterElement.SetAttribute("name", parameterName);
            parameterElement.InnerText = ToText(parameterValue);
            lastExecElement.AppendChild(parameterElement);
        }

        /// <summary>The document built so far.</summary>
        public string GetXMLString()
        {
            return xmlDocument.OuterXml;
        }

        private XmlElement AddRequest(string requestName, string propertyName)
        {
            XmlElement requestElement = xmlDocument.CreateElement(requestName);
            requestElement.SetAttribute("name", propertyName);
            rootElement.AppendChild(requestElement);
            return requestElement;
        }

        private static void SetAttribute(XmlElement element, string attributeName, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                element.SetAttribute(attributeName, value);
            }
        }

        private static string ToText(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
