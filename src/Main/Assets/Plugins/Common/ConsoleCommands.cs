/*
 * Handlers for developer console commands that destroy, list or toggle scene objects by name or
 * slash-separated path, and set or remove debug flags in ModelGame. Each takes the console host,
 * the full command line and the parsed arguments. Scene results are echoed to DebugConsole, while
 * the debug-flag handlers log through Utils.Log.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Plugins.Common {
    internal static class ConsoleCommands {

        /// <summary>
        /// Command words; several handlers act only when the command line starts with the word
        /// followed by a space.
        /// </summary>
        const string ConsolecommandLinePrintSceneObjectsNames = "printsceneobjectsnames";
        const string ConsolecommandLineShowSceneObject = "enablecomponents";
        const string ConsolecommandLineDestroySceneObject = "destroysceneobject";
        const string ConsoleCommandsDestroyAllWithName = "destroy_all";
        const string ConsoleCommandsSetDebugFlag = "sdf";
        const string ConsoleCommandsRemoveDebugFlag = "rdf";

        public static void RegisterCommands () {
        }

        /// <summary>
        /// Matches whole names case-insensitively and destroys every match, echoing the count.
        /// Unity's Destroy takes effect at the end of the frame, so the objects still exist until
        /// then.
        /// </summary>
        static void OnDestroyAllWithName(IDebugCommandHost debugCommandHost, string s, IList<string> arg3) {
            if (arg3 == null || arg3.Count < 1) {
                DebugConsole.I.Echo(D.Fmt("[{0}] -- need one argument, <name>", new object[] { ConsoleCommandsDestroyAllWithName }));
                return;
            }
            var objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
            var n = arg3[0].ToLower();
            var count = 0;
            foreach (GameObject obj in objs) {
                if (obj.name.ToLower() == n) {
                    count++;
                    UnityEngine.Object.Destroy(obj);
                }
            }
            DebugConsole.I.Echo(D.Fmt("[{0}] -- {1} objects destroyed", new object[] { ConsoleCommandsDestroyAllWithName, count }));
        }

        /// <summary>
        /// Needs at least one argument, the flag name; extra arguments are ignored.
        /// </summary>
        static void OnRemoveDebugFlag(IDebugCommandHost debugCommandHost, string commandLine, IList<string> args) {
			if (args.Count > 0 && commandLine.StartsWith(ConsoleCommandsRemoveDebugFlag + " ")) {
                Utils.Log(new object[]{"Remove debug flag",args[0] });
                ModelGame.I.DebugFlags.Remove(args[0]);
            }
        }

        /// <summary>
        /// args[0] is the flag name and args[1] its value; with fewer than two arguments nothing
        /// happens and nothing is echoed.
        /// </summary>
        static void OnSetDebugFlag(IDebugCommandHost debugCommandHost, string commandLine, IList<string> args) {
			if (args.Count >= 2 && commandLine.StartsWith(ConsoleCommandsSetDebugFlag + " ")) {
                Utils.Log(new object[]{"Set debug flag",args[0], args[1] });
                ModelGame.I.DebugFlags.Set(args[0], args[1]);
            }
        }
		
        /// <summary>
        /// Lists only root objects, those without a parent; arguments are ignored.
        /// </summary>
        static void OnConsoleCommandPrintSceneObjectsNames(IDebugCommandHost console, string commandLine, IList<string> args) {
            var objs = UnityEngine.Object.FindObjectsOfType(typeof (GameObject));
            foreach (GameObject obj in objs) {
                if (obj.transform.parent == null) {
                    DebugConsole.I.Echo("  " + (obj.name));
                }
            }
        }


        /// <summary>
        /// args[0] equal to "true" enables, and any other value disables. Each later argument is a
        /// path split on '/', and every MonoBehaviour under the found object, inactive ones
        /// included, is toggled; unresolved paths are skipped.
        /// </summary>
        static void OnConsoleCommandShowSceneObject(IDebugCommandHost console, string commandLine, IList<string> args) {
			if (commandLine.StartsWith(ConsolecommandLineShowSceneObject + " ")) {
                var show = args[0] == "true";
                for (int i = 1; i<args.Count; i++) {
                    var path = args[i].Split('/');
                    var obj = Utils.FindByPath(path);
                    if (obj != null) {
                        foreach (var mb in obj.GetComponentsInChildren<MonoBehaviour>(true)) {
                            mb.enabled = show;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every argument is a slash-separated path; each object found has its GameObject
        /// destroyed, and unknown paths are skipped silently.
        /// </summary>
        static void OnConsoleCommandDestroySceneObject(IDebugCommandHost console, string commandLine, IList<string> args) {
			if (commandLine.StartsWith(ConsolecommandLineDestroySceneObject + " ")) {
                foreach (var arg in args) {
                    var path = arg.Split('/');
                    var obj = Utils.FindByPath(path);
                    if (obj != null) {
                        UnityEngine.Object.Destroy(obj.gameObject);
                    }
                }
            }
            
        }

    }
}
