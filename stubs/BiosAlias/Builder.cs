// Stand-in for com.hp.dfm.biosalias (the maker's BIOS alias library, not served by any registry):
// reads an alias file into AliasSetting objects.
//
// Alias file shape (attributes in [] are optional; defaults after '='):
// <Aliases>
//   <Category name="Security"> <Title lang="en">Security</Title> ... </Category>
//   <Alias name="AliasName" category="Security" [visible=true] [order=0] [enforceable=true]
//          [access=ReadWrite (an AccessEnumeration name)] [mask="regex the value must match"]>
//     <Label lang="en">Shown name</Label> ...   <Description lang="en">Help text</Description> ...
//     <Setting name="BIOS setting name" type="a DatatypeEnumeration name">   (one or more)
//       [<Default value="..." [label="..."] />]
//       <Value name="Enable" [label="Enabled"]>                             (zero or more)
//         [<Raw>BIOS string</Raw> ...]                                     (none: the name itself)
//         [<Cascade target="OtherAlias" value="ValueName" />]              sets a value of the target
//         [<Cascade target="OtherAlias" pattern="regex" />]                extracts the target's value
//       </Value>
//     </Setting>
//   </Alias>
// </Aliases>
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace com.hp.dfm.biosalias
{
    public class Builder
    {
        private const string EmbeddedAliasFile = "com.hp.dfm.biosalias.aliases.xml";

        /// <summary>baseFolder is not used: every caller passes it empty and reads a file by its full path.</summary>
        public Builder(string baseFolder)
        {
        }

        /// <summary>
        /// Reads the alias file at path. With nullOnError a missing or unreadable file gives null,
        /// so the caller can fall back to the embedded file; otherwise the failure is thrown.
        /// </summary>
        public CollectionOf<AliasSetting> FromAliasFile(string path, bool nullOnError)
        {
            return Load(() => XDocument.Load(path), nullOnError);
        }

        /// <summary>Reads the alias file built into this library.</summary>
        public CollectionOf<AliasSetting> FromEmbeddedAliasFile(bool nullOnError)
        {
            return Load(() =>
            {
                using (Stream stream = typeof(Builder).Assembly.GetManifestResourceStream(EmbeddedAliasFile))
                {
                    return XDocument.Load(stream);
                }
            }, nullOnError);
        }

        private static CollectionOf<AliasSetting> Load(Func<XDocument> open, bool nullOnError)
        {
            try
            {
                return Read(open().Root);
            }
            catch (Exception) when (nullOnError)
            {
                return null;
            }
        }

        private static CollectionOf<AliasSetting> Read(XElement root)
        {
            var settings = new CollectionOf<AliasSetting>();
            settings.Categories = root.Elements("Category").Select(c => new CategorySetting
            {
                Name = Required(c, "name"),
                Titles = c.Elements("Title").ToDictionary(t => Required(t, "lang"), t => t.Value)
            }).ToList();
            settings.AddRange(root.Elements("Alias").Select(a => new AliasSetting
            {
                Name = Required(a, "name"),
                Category = (string)a.Attribute("category") ?? string.Empty,
                Visible = (bool?)a.Attribute("visible") ?? true,
                InCategoryOrdering = (int?)a.Attribute("order") ?? 0,
                IsEnforceable = (bool?)a.Attribute("enforceable") ?? true,
                AccessPermissions = (AccessEnumeration)Enum.Parse(typeof(AccessEnumeration), (string)a.Attribute("access") ?? "ReadWrite"),
                DisplayMask = (string)a.Attribute("mask"),
                Labels = a.Elements("Label").ToDictionary(l => Required(l, "lang"), l => l.Value),
                Descriptions = a.Elements("Description").ToDictionary(d => Required(d, "lang"), d => d.Value),
                Settings = a.Elements("Setting").Select(ReadDefinition).ToList()
            }));
            if (settings.Any(s => s.Settings.Count == 0))
            {
                throw new InvalidDataException("Every Alias needs at least one Setting.");
            }
            return settings;
        }

        private static AliasSetting.SettingDefinition ReadDefinition(XElement s)
        {
            XElement def = s.Element("Default");
            return new AliasSetting.SettingDefinition
            {
                Name = Required(s, "name"),
                Type = (DatatypeEnumeration)Enum.Parse(typeof(DatatypeEnumeration), Required(s, "type")),
                Default = def == null ? null : Tuple.Create(Required(def, "value"), (string)def.Attribute("label")),
                Values = s.Elements("Value").Select(v =>
                {
                    var value = new SettingValue { Name = Required(v, "name"), Label = (string)v.Attribute("label") };
                    value.Values = v.Elements("Raw").Select(r => r.Value).DefaultIfEmpty(value.Name).ToList();
                    value.Cascade = v.Elements("Cascade").Select(c =>
                        Tuple.Create(Required(c, "target"), (string)c.Attribute("value"), (string)c.Attribute("pattern"))).ToList();
                    return value;
                }).ToList()
            };
        }

        private static string Required(XElement element, string attribute)
        {
            return (string)element.Attribute(attribute)
                ?? throw new InvalidDataException($"<{element.Name}> needs the attribute '{attribute}'.");
        }
    }
}
