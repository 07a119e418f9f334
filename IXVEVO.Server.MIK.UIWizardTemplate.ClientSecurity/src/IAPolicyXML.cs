/*
 * Builds a policy XML document step by step inside the single XmlDocument held in doc.
 * CreateXmlDocument must run first, then CreatePolicySpecification makes the root element. Each
 * later Create method makes one element, appends it to the parent the caller passes in, and in
 * most cases returns it as the parent for the next call. The caller therefore decides the nesting,
 * for example PolicySpecification, Declarations, PolicyInstances, PolicyInstance, FactorSets,
 * FactorSet. AND adds a factor instance inside an existing set, while OR opens a new set beside
 * the others. Boolean attributes are written in lowercase, and GetXMLString returns the finished
 * text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    class IAPolicyXML
    {
        /// <summary>
        /// Null until CreateXmlDocument runs, and every other method dereferences it, so calling
        /// any of them first throws NullReferenceException.
        /// </summary>
        private XmlDocument doc;

        #region Security Profile XML Generation

        //---------------------CONSTRUCTOR--------------------
        public IAPolicyXML()
        {
            doc = null;
        }
        //--------------------------------------------------
        /// <summary>
        /// return the string of xml.
        /// </summary>
        public string GetXMLString()
        {
            // Serializes the whole document, declaration included, as one string with no
            // indentation added.
            return doc.OuterXml;
        }


        /// <summary>
        /// DEBUG use only
        /// </summary>
        public void PrintXml()
        {
            // Reparses the text with LINQ to XML only to indent it; XDocument.ToString leaves the
            // XML declaration out of what is printed.
            var prettyPrintedXml = System.Xml.Linq.XDocument.Parse(doc.OuterXml).ToString();
            Console.WriteLine(prettyPrintedXml);
        }


        /// <summary>
        /// init a doc.
        /// </summary>
        public void CreateXmlDocument()
        {
            // Create an XmlDocument object.
            doc = new XmlDocument();
            // Create and append the XML declaration.
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            // The document was just created, so DocumentElement is null, and InsertBefore with a
            // null reference node appends the declaration as the first child. Calling this method
            // again starts over with a fresh, empty document.
            XmlElement root = doc.DocumentElement; doc.InsertBefore(dec, root);
        }

        /// <summary>
        /// First element underneath xml_root
        /// the return value should be passed into other funtion as argument
        /// </summary>
        /// <returns>XmlElement</returns>
        public XmlElement CreatePolicySpecification(
            string policyIdentifier,
            string policyVersion,
            string specVersion,
            string formatVersion,
            string minimalFormatVersion
            )
        {

            //      <PolicySpecification>
            //          <Definitions> ... </Definitions>
            //          <Declarations> ... </Declarations>
            //      </PolicySpecification>
            XmlElement policySpecification = doc.CreateElement("PolicySpecification");
            // create element attribute.
            policySpecification.SetAttribute("PolicyIdentifier", policyIdentifier);
            policySpecification.SetAttribute("PolicyVersion", policyVersion);
            policySpecification.SetAttribute("SpecVersion", specVersion);
            // Stamped with the local time of the call in the round-trip "o" format, which includes
            // the offset from UTC.
            policySpecification.SetAttribute("PolicyUpdateDate", DateTime.Now.ToString("o"));
            policySpecification.SetAttribute("FormatVersion", formatVersion);
            policySpecification.SetAttribute("MinimalFormatVersion", minimalFormatVersion);
            // This element becomes the document root. An XmlDocument holds only one root element,
            // so a second call on the same document throws.
            doc.AppendChild(policySpecification);
            // DocumentElement is the element just appended, so both namespace declarations land on
            // PolicySpecification, after its other attributes.
            doc.DocumentElement.SetAttribute("xmlns:xsi",
                "http://www.w3.org/2001/XMLSchema-instance");
            doc.DocumentElement.SetAttribute("xmlns:xsd",
                "http://www.w3.org/2001/XMLSchema");
            return policySpecification;
        }

        public XmlElement CreateDefinitions(XmlElement policySpecification)
        {
            // The returned Definitions element is the parent for CreateActionDefinitions and
            // CreateFactorDefinitions.
            XmlElement definitions = doc.CreateElement("Definitions");
            policySpecification.AppendChild(definitions);
            return definitions;
        }

        public XmlElement CreateActionDefinitions(XmlElement definitions)
        {
            // The returned element is the parent for each CreateActionDefinition call.
            XmlElement actionDefinitions = doc.CreateElement("ActionDefinitions");
            definitions.AppendChild(actionDefinitions);
            return actionDefinitions;
        }

        // just init element, no return value
        public void CreateActionDefinition(XmlElement actionDefinitions, string name, string id)
        {
            // Returns nothing, so nothing further can be nested inside an ActionDefinition through
            // this class.
            XmlElement actionDefinition = doc.CreateElement("ActionDefinition");
            actionDefinitions.AppendChild(actionDefinition);
            actionDefinition.SetAttribute("Name", name);
            actionDefinition.SetAttribute("Id", id);
        }

        //      <FactorDefinitions>
        //          <FactorDefinition>
        public XmlElement CreateFactorDefinitions(XmlElement definitions)
        {
            // The returned element is the parent for each CreateFactorDefinition call.
            XmlElement factorDefinitions = doc.CreateElement("FactorDefinitions");
            definitions.AppendChild(factorDefinitions);
            return factorDefinitions;
        }
        public XmlElement CreateFactorDefinition(
            XmlElement factorDefinitions, string name, string ui, bool isContinuous,
        bool isHardened, string factorType)
        {
            // The returned FactorDefinition is the parent for CreateParameterDefinitions.
            XmlElement factorDefinition = doc.CreateElement("FactorDefinition");
            factorDefinitions.AppendChild(factorDefinition);
            factorDefinition.SetAttribute("Name", name);
            factorDefinition.SetAttribute("Ui", ui);
            // bool.ToString gives "True" or "False"; lowering it yields "true" or "false", the XML
            // Schema spelling of a boolean.
            factorDefinition.SetAttribute("IsContinuous", isContinuous.ToString().ToLower());
            factorDefinition.SetAttribute("IsHardened", isHardened.ToString().ToLower());
            factorDefinition.SetAttribute("FactorType", factorType);
            return factorDefinition;
        }

        //          <FactorDefinition>
        //              <ParameterDefinitions>
        public XmlElement CreateParameterDefinitions(XmlElement factorDefinition)
        {
            // The returned element is the parent for each CreateParameterDefinition call.
            XmlElement parameterDefinitions = doc.CreateElement("ParameterDefinitions");
            factorDefinition.AppendChild(parameterDefinitions);
            return parameterDefinitions;
        }

        //                  <ParameterDefinition>
        //              </ParameterDefinitions>
        //          </FactorDefinition>
        //      </FactorDefinitions>
        public void CreateParameterDefinition(XmlElement parameterDefinitions, string name,
        bool isEnrollment, string type,
        string defaultValue, string min, string max
            )
        {
            // Default, Min and Max are written exactly as the caller's strings, with no check that
            // the default lies between the bounds.
            XmlElement parameterDefinition = doc.CreateElement("ParameterDefinition");
            parameterDefinitions.AppendChild(parameterDefinition); parameterDefinition.SetAttribute("Name", name);
            parameterDefinition.SetAttribute("IsEnrollment", isEnrollment.ToString().ToLower());
            parameterDefinition.SetAttribute("Type", type);
            parameterDefinition.SetAttribute("Default", defaultValue);
            parameterDefinition.SetAttribute("Min", min);
            parameterDefinition.SetAttribute("Max", max);
        }

        //      <Declarations>
        public XmlElement CreateDeclarations(XmlElement policySpecification)
        {
            // The returned Declarations element is the parent for CreateFactorDeclarations and is
            // also passed to CreatePolicyInstances.
            XmlElement declarations = doc.CreateElement("Declarations");
            policySpecification.AppendChild(declarations);
            return declarations;
        }

        //          <FactorDeclarations>
        //              <FactorDeclaration>
        public XmlElement CreateFactorDeclarations(XmlElement declarations)
        {
            // The returned element is the parent for each CreateFactorDeclaration call.
            XmlElement factorDeclarations = doc.CreateElement("FactorDeclarations");
            declarations.AppendChild(factorDeclarations);
            return factorDeclarations;
        }

        public XmlElement CreateFactorDeclaration(
            XmlElement factorDeclarations, string name, string definitionName
            )
        {
            // Returned so parameter instances can be attached to the declaration through
            // CreateParameterInstances.
            XmlElement factorDeclaration = doc.CreateElement("FactorDeclaration");
            factorDeclarations.AppendChild(factorDeclaration);
            factorDeclaration.SetAttribute("Name", name);
            factorDeclaration.SetAttribute("DefinitionName", definitionName);
            return factorDeclaration;
        }

        //              <FactorDeclaration>
        //          </FactorDeclarations>
        //          <From Declarations in PolicyInstance to PolicyInstance>
        public XmlElement CreateParameterInstances(XmlElement xmlElement)
        {
            // Accepts any parent element, so it serves FactorDeclaration as well as
            // FactorInstance; CreateFactorInstance calls it for every instance it makes.
            XmlElement parameterInstances = doc.CreateElement("ParameterInstances");
            xmlElement.AppendChild(parameterInstances);
            return parameterInstances;
        }

        // just add element stuff. no return
        public void CreateParameterInstance(XmlElement xmlElement, string definitionName, string value)
        {
            // Each call adds one ParameterInstance, and entries are not merged, so two calls with
            // the same definitionName give two elements.
            XmlElement parameterInstance = doc.CreateElement("ParameterInstance");
            xmlElement.AppendChild(parameterInstance);
            parameterInstance.SetAttribute("DefinitionName", definitionName);
            parameterInstance.SetAttribute("Value", value);
        }
        //      </Declarations>
        //      <PolicyInstances>
        public XmlElement CreatePolicyInstances(XmlElement declarations)
        {
            //      <PolicyInstances>
            XmlElement policyInstances = doc.CreateElement("PolicyInstances");
            // The new element goes under whatever element is passed as declarations.
            declarations.AppendChild(policyInstances);
            return policyInstances;
        }
        //          <PolicyInstance>
        public XmlElement CreatePolicyInstance(XmlElement policyInstances, string policyId)
        {
            // The returned element is the parent for CreateFactorSets.
            XmlElement policyInstance = doc.CreateElement("PolicyInstance");
            policyInstances.AppendChild(policyInstance);
            policyInstance.SetAttribute("PolicyId", policyId);
            return policyInstance;
        }

        public XmlElement CreateFactorSets(XmlElement policyInstance)
        {
            // The returned element is the parent for CreateFactorSet, OR and the sets they add.
            XmlElement factorSets = doc.CreateElement("FactorSets");
            policyInstance.AppendChild(factorSets);
            return factorSets;
        }

        public XmlElement CreateFactorSet(XmlElement factorSets)
        {
            // Returns an empty FactorSet; the overload below fills one with a FactorInstance.
            XmlElement factorSet = doc.CreateElement("FactorSet");
            factorSets.AppendChild(factorSet);
            return factorSet;
        }

        /// <summary>
        /// CreateFactorSet, in which would contain the FactorInstance
        /// </summary>
        public XmlElement CreateFactorSet(XmlElement factorSets,
        string declarationName,
        bool condition = true,
        Dictionary<string, string> parameters = null)
        {

            //          <FactorSet>
            //              <FactorInstances>
            //                  <FactorInstance DeclarationName="Factor0" Condition="true">
            XmlElement factorSet = CreateFactorSet(factorSets);
            // Builds FactorSet, FactorInstances and FactorInstance in one call with the given
            // parameters, and returns the FactorSet rather than the instance; unlike OR, it adds
            // no Continuous element.
            XmlElement factorInstances = CreateFactorInstances(factorSet);
            XmlElement factorInstance = CreateFactorInstance(factorInstances, declarationName, condition, parameters);
            //              </FactorInstances>
            //          </FactorSet>
            return factorSet;
        }

        /// <summary>
        /// CreateFactorInstances, which would contain the FactorInstance.
        /// </summary>
        public XmlElement CreateFactorInstances(XmlElement factorSet)
        {
            // The returned element is the parent that AND and CreateFactorInstance add instances
            // to.
            XmlElement factorInstances = doc.CreateElement("FactorInstances");
            factorSet.AppendChild(factorInstances);
            return factorInstances;
        }
        public void CreateContinuous(XmlElement factorSet, bool forceContinuous = false,
        int disconnectCheck = 0, int reconnectCheck = 0)
        {
            // With the defaults this writes ForceContinuous="false", DisconnectCheck="0" and
            // ReconnectCheck="0". The element goes directly under factorSet, after whatever the
            // set already holds.
            XmlElement factorInstances = doc.CreateElement("Continuous");
            factorInstances.SetAttribute("ForceContinuous", forceContinuous.ToString().ToLower());
            factorInstances.SetAttribute("DisconnectCheck", disconnectCheck.ToString().ToLower());
            factorInstances.SetAttribute("ReconnectCheck", reconnectCheck.ToString().ToLower());
            factorSet.AppendChild(factorInstances);
        }
        /// <summary>
        /// CreateFactorInstance, which would contain the ParameterInstance.
        /// </summary>
        public XmlElement CreateFactorInstance(XmlElement factorInstances,
        string declarationName, bool condition = true, Dictionary<string, string> parameters = null)
        {
            // A ParameterInstances child is always created, so an instance with null or empty
            // parameters still carries an empty ParameterInstances element.
            XmlElement factorInstance = doc.CreateElement("FactorInstance");
            factorInstance.SetAttribute("DeclarationName", declarationName);
            factorInstance.SetAttribute("Condition", condition.ToString().ToLower());
            //                      <ParameterInstances>
            XmlElement parameterInstances = CreateParameterInstances(factorInstance);
            //                          <ParameterInstance DefinitionName="Invalid" Value="3" />
            if (parameters != null)
            {
                // Entries are written in the dictionary's enumeration order, one ParameterInstance
                // each.
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    string DefinationName = parameter.Key;
                    string Value = parameter.Value;
                    CreateParameterInstance(parameterInstances, DefinationName, Value);
                }
            }

            //                      </ParameterInstances>
            //                  </FactorInstance>
            factorInstances.AppendChild(factorInstance);
            return factorInstance;
        }
        /// <summary>
        /// AND() would accept new unary
        /// and add new unary to the list.
        /// </summary>
        public void AND(XmlElement factorInstances, string declarationName, bool condition, Dictionary<string, string> parameters = null)
        {
            // Appends the instance to an existing FactorInstances element, so it sits beside the
            // instances already in that set. The instance is created without parameters; they are
            // then written under a ParameterInstances element made here.
            XmlElement factorInstance = CreateFactorInstance(factorInstances, declarationName, condition);
            XmlElement parameterInstances = CreateParameterInstances(factorInstance);
            //                          <ParameterInstance DefinitionName="Invalid" Value="3" />
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    string DefinationName = parameter.Key;
                    string Value = parameter.Value;
                    CreateParameterInstance(parameterInstances, DefinationName, Value);
                }
            }
        }

        /// <summary>
        /// OR() would ADD NEW OPERAND TO THE ORRANGEMENT
        /// which is seriouslly different from the AND()
        /// </summary>
        public XmlElement OR(XmlElement factorSets, string declarationName, bool condition,
        Dictionary<string, string> parameters = null)
        {
            //          <FactorSet>
            XmlElement factorSet = CreateFactorSet(factorSets);
            //              <FactorInstances>
            XmlElement factorInstances = CreateFactorInstances(factorSet);
            //                  <FactorInstance DeclarationName="Factor0" Condition="true">
            XmlElement factorInstance = CreateFactorInstance(factorInstances, declarationName, condition);
            //                      <ParameterInstances>
            XmlElement parameterInstances = CreateParameterInstances(factorInstance);
            //                          <ParameterInstance DefinitionName="Invalid" Value="3" />
            if (parameters != null)
            {
                // Unlike AND, OR opens a new FactorSet under factorSets holding one
                // FactorInstance, so each call adds a sibling set instead of joining an existing
                // one. As in AND, the parameters go under a ParameterInstances element made here
                // after CreateFactorInstance has run without them.
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    string DefinationName = parameter.Key;
                    string Value = parameter.Value;
                    CreateParameterInstance(parameterInstances, DefinationName, Value);
                }
            }
            // Each set made by OR gets a Continuous element with the defaults false, 0 and 0,
            // placed after its FactorInstances.
            CreateContinuous(factorSet);
            // Returns the FactorSet; to add more instances with AND, the caller must pass the
            // set's FactorInstances child, not the set itself.
            return factorSet;
        }
        #endregion


    }

}
