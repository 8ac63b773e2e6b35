/*
 * Runs the program either as a window or as a console run, chosen by the command-line flags. With
 * none of -m, -e or -s given, it opens MainForm, loading the model file if one was named.
 * Otherwise RunConsole loads every module facade from the DLLs beside the program and picks the
 * one named by -m. It parses the model with that module, then either simulates the -s process for
 * up to -n steps or verifies every assertion through Verify. Argument, parse and simulation errors
 * go through Fail, which writes to standard error and returns exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Main
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string module = null, engine = null, process = null, file = null;
            int steps = 10;
            for (int i = 0; i < args.Length; i++)
            {
                // A flag given as the last argument, such as a lone "-m", gets the empty string
                // instead of staying null, so it still selects console mode.
                bool hasValue = i + 1 < args.Length;
                switch (args[i])
                {
                    case "-m": module = hasValue ? args[++i] : ""; break;
                    case "-e": engine = hasValue ? args[++i] : ""; break;
                    case "-s": process = hasValue ? args[++i] : ""; break;
                    case "-n":
                        // The value is consumed before parsing, so "-n x" uses up "x" and then
                        // fails instead of taking "x" as the file.
                        if (!hasValue || !int.TryParse(args[++i], out steps))
                        {
                            return Fail("-n needs a number of steps.");
                        }
                        break;
                    // Any other argument is the model file; when several are given, the last one
                    // wins.
                    default: file = args[i]; break;
                }
            }

            // This is checked before the mode is chosen, so the window mode also exits on a
            // missing file.
            if (file != null && !File.Exists(file))
            {
                return Fail("Model file not found: " + file);
            }
            // Only -m, -e and -s switch to console mode; "-n" alone still opens the window.
            if (module == null && engine == null && process == null)
            {
                Application.EnableVisualStyles();
                // A module's own window runs outside MainForm.Run: its errors are shown, and the program goes on.
                Application.ThreadException += (s, e) => MessageBox.Show(e.Exception.Message, "PAT", MessageBoxButtons.OK, MessageBoxIcon.Error);
                MainForm form = new MainForm();
                if (file != null)
                {
                    form.OpenFile(file);
                }
                Application.Run(form);
                return 0;
            }
            return RunConsole(module, engine, process, steps, file);
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }

        private static int RunConsole(string moduleName, string engine, string process, int steps, string file)
        {
            if (file == null)
            {
                return Fail("No model file given.");
            }
            // The show-model callback prints the text and ignores the name.
            List<ModuleFacadeBase> modules = LoadModules((text, name) => Console.WriteLine(text));
            // If -m was not given, moduleName is null and no module matches unless one reports a
            // null name.
            ModuleFacadeBase module = modules.FirstOrDefault(m => m.ModuleName == moduleName);
            if (module == null)
            {
                return Fail("Unknown module: " + moduleName + ". Modules: " + string.Join(", ", modules.Select(m => "\"" + m.ModuleName + "\"")));
            }

            SpecificationBase spec;
            try
            {
                spec = module.ParseSpecification(File.ReadAllText(file), "", Path.GetFullPath(file));
            }
            catch (Exception e)
            {
                return Fail("Parse error: " + e.Message);
            }

            if (process != null)
            {
                try
                {
                    ConfigurationBase state = spec.SimulationInitialization(process);
                    // The loop ends after steps iterations or when a state has no successor; with
                    // the default of 10 it prints at most steps 0 to 9.
                    for (int i = 0; i < steps && state != null; i++)
                    {
                        Console.WriteLine("Step " + i + " [" + state.Event + "]: " + state);
                        List<ConfigurationBase> next = state.MakeOneMove().ToList();
                        foreach (ConfigurationBase successor in next)
                        {
                            Console.WriteLine("    -> " + successor.Event + ": " + successor);
                        }
                        // The simulation always follows the first successor; the others are only
                        // printed.
                        state = next.FirstOrDefault();
                    }
                }
                catch (Exception e)
                {
                    return Fail("Simulation error: " + e.Message);
                }
                // Simulation mode never verifies the assertions.
                return 0;
            }

            foreach (KeyValuePair<string, AssertionBase> pair in spec.AssertionDatabase)
            {
                // A verification failure comes back as text, so the exit code stays 0.
                Console.WriteLine(Verify(pair.Value, engine));
            }
            return 0;
        }

        /// <summary>Finds every ModuleFacadeBase subclass in the assemblies beside the program.</summary>
        public static List<ModuleFacadeBase> LoadModules(ShowModelDelegate showModel)
        {
            List<ModuleFacadeBase> modules = new List<ModuleFacadeBase>();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The paths are sorted so that the module order is stable, which decides which module
            // a duplicate name matches.
            foreach (string path in Directory.GetFiles(folder, "*.dll").OrderBy(p => p))
            {
                string name = Path.GetFileNameWithoutExtension(path);
                if (name == "PAT.Common" || name == "PAT.Main")
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(path).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // When only some types fail to load, the ones that loaded are still searched.
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    // GetConstructor with no parameter types finds only a public parameterless
                    // constructor; other facades are skipped.
                    if (type.IsSubclassOf(typeof(ModuleFacadeBase)) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        ModuleFacadeBase module = (ModuleFacadeBase)Activator.CreateInstance(type);
                        // ShowModel is set before ReadConfiguration, so the configuration step
                        // already has the callback.
                        module.ShowModel = showModel;
                        module.ReadConfiguration();
                        modules.Add(module);
                    }
                }
            }
            return modules;
        }

        /// <summary>Runs one assertion with the given engine where it offers it, else its first engine.</summary>
        public static string Verify(AssertionBase assertion, string engine)
        {
            List<AddimissibleBehavior> behaviors = assertion.ModelCheckingOptions.AddimissibleBehaviors;
            // A null engine never matches, so the first behavior is taken. A named engine offered
            // only by the second behavior selects that second behavior.
            AddimissibleBehavior chosen = behaviors.FirstOrDefault(b => engine != null && b.VerificationEngines.Contains(engine));
            if (chosen == null)
            {
                chosen = behaviors.FirstOrDefault();
                // With no behaviors at all, both the behavior name and the engine become null.
                engine = chosen != null ? chosen.VerificationEngines.FirstOrDefault() : null;
            }
            assertion.SelectedBahaviorName = chosen != null ? chosen.Name : null;
            assertion.SelectedEngineName = engine;
            try
            {
                TextWriter output = Console.Out;
                // Console output is silenced during the run and restored in finally, even when
                // RunVerification throws.
                Console.SetOut(TextWriter.Null);
                try
                {
                    assertion.RunVerification();
                }
                finally
                {
                    Console.SetOut(output);
                }
                return assertion.GetResultString() + assertion.GetStatisticsString();
            }
            catch (Exception e)
            {
                return "Verification of " + assertion + " failed: " + e.Message + Environment.NewLine;
            }
        }
    }
}
