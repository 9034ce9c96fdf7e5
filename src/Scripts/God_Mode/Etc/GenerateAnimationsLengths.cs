/*
 * Walks each character folder under Resources/Characters and each weapon folder under its
 * Animations, loads every FBX there as a resource and writes one line per clip to
 * Resources/AnimationsLengths.txt. Each line holds character, weapon, animation name and clip
 * length in milliseconds. OnGUI__ draws a button that runs Generate.
 */
using System;
using System.IO;
using System.Text;
using Evolution.GameModel;
using Yarx;
using UnityEngine;

/// <summary>
/// This classs used to generate animations lengths once and then load them at application start instead of manual calculations.
/// </summary>
class GenerateAnimationsLengths : MonoBehaviour
{
    internal const string FileName = "AnimationsLengths";

    private void OnGUI__()
    {
        if (GUI.Button(new Rect(10, 10, 400, 100), "Generate animations timeouts")) Generate();
    }

    private static void Generate()
    {
        var text = new StringBuilder();
        var charactersDir = Path.Combine(Path.Combine(Application.dataPath, "Resources"), "Characters");
        var charactersDirs = Directory.GetDirectories(charactersDir);
        foreach (var charDir in charactersDirs)
        {
            var character = Path.GetFileName(charDir);
            // Version-control folders sit beside character folders and are skipped.
            if (character == ".svn") continue;

            var animationDirs = Directory.GetDirectories(Path.Combine(charDir, "Animations"));
            foreach (var animDir in animationDirs)
            {
                var weapon = Path.GetFileName(animDir);
                if (weapon == ".svn") continue;

                var resFiles = Directory.GetFiles(animDir, "*.FBX");
                foreach (var resFileName in resFiles)
                {
                    var resName = Path.GetFileNameWithoutExtension(resFileName);
                    // Resource paths are relative to Resources and carry no extension.
                    var path = "Characters/{0}/Animations/{1}/{2}".F(character, weapon, resName); 

                    GameObject asset = Utils.LoadResource(path) as GameObject;
                    if (asset == null) { Debug.Log("ERROR: can't load " + path); continue; }
                    if (asset.animation == null) { Debug.Log("ERROR: no animation " + path); continue; }

                    // Clip length in seconds is truncated to whole milliseconds, so 1.2346 s
                    // becomes 1234.
                    var line = "{0} {1} {2} {3}".F(character, weapon, GetAnimationName(resName), (int)(asset.animation.clip.length * 1000));
                    text.AppendLine(line);
                }
            }   
        }
        File.WriteAllText(Utils.CombinePath(Application.dataPath, "Resources", "AnimationsLengths.txt"), text.ToString());   
        Debug.Log("WORK DONE");
    }

    private static string GetAnimationName(string s)
    {
        // Takes the text after the first '@', so "Hero@Run" gives "Run". With no '@', IndexOf
        // returns -1, Remove(0, 0) removes nothing, and the whole name is returned.
        var index = s.IndexOf('@');
        return s.Remove(0, index + 1);
    }

}
