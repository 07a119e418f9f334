using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UI.Templates.PluginFactory;
using Xunit;

namespace Security.Tests.Start
{
    /// <summary>
    /// The wizards PluginUIFactory loads by name from the start folder (examples/ConsoleHost's
    /// output). Names are resolved, not constructed: a wizard's construction makes WPF objects,
    /// and under Mono the factory itself cannot run, since it builds the BIOS password wizard
    /// directly and the runtime then loads that wizard's WPF types.
    /// </summary>
    public class PluginUIFactoryTests
    {
        private static readonly string repository = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        /// <summary>The string literals of a method, in order, read from its IL (ldstr).</summary>
        private static List<string> Literals(MethodInfo method)
        {
            byte[] il = method.GetMethodBody().GetILAsByteArray();
            var literals = new List<string>();
            for (int i = 0; i + 4 < il.Length; i++)
            {
                int token = BitConverter.ToInt32(il, i + 1);
                if (il[i] == 0x72 && (token >> 24) == 0x70)
                {
                    literals.Add(method.Module.ResolveString(token));
                    i += 4;
                }
            }
            return literals;
        }

        [Fact]
        public void EachWizardOfTheSolutionResolvesInTheStartFolder()
        {
            string startFolder = Path.Combine(repository, "examples/ConsoleHost/bin", Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')));
            string solution = File.ReadAllText(Path.Combine(repository, "Security.sln"));
            List<string> literals = Literals(typeof(PluginUIFactory).GetMethod("CreatePluginUI2"));
            var named = Enumerable.Range(0, literals.Count - 1).Where(i => literals[i].EndsWith(".dll")).Select(i => new { File = literals[i], Type = literals[i + 1] }).ToList();
            var built = named.Where(wizard => solution.Contains("\\" + Path.GetFileNameWithoutExtension(wizard.File) + ".csproj")).ToList();

            Assert.Equal(15, named.Count);
            Assert.NotEmpty(built);
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(startFolder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.ReflectionOnlyLoadFrom(file) : Assembly.ReflectionOnlyLoad(e.Name);
            };
            foreach (var wizard in built)
            {
                string path = Path.Combine(startFolder, wizard.File);
                Assert.True(File.Exists(path), path);
                Type type = Assembly.LoadFile(path).GetType(wizard.Type, true);
                // Interfaces, not IsAssignableFrom: Mono cannot lay out a wizard whose fields are WPF pages.
                Assert.Contains(typeof(IPluginWizardUI), type.GetInterfaces());
                // Its constructors are read reflection-only, which lays out no field, for the same reason.
                IEnumerable<string> parameters = Assembly.ReflectionOnlyLoadFrom(path).GetType(wizard.Type, true).GetConstructors()
                    .Select(c => string.Join(",", c.GetParameters().Select(p => p.ParameterType.FullName)));
                Assert.Contains(parameters, p => p == "" || p == typeof(MIKCore).FullName);
            }
        }
    }
}
