// Stand-in for the engine (UnityEngine.RuntimeAnimatorController): an animator's controller asset, read from a plain data
// file of the game's Resources ('.controller'), one state a line: "Name length loop|once start event... behaviour...".
// start is "Param=true" or "Param=false" (the bool changing to that value), else "Param" (each set to a value not 0: a bool
// or trigger is used up as the state starts); an event is "time:Method" or "time:Method:argument" (an int, a float, "@path"
// of an asset, else a string); a behaviour is the full name of a StateMachineBehaviour class.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal class State
        {
            public string Name;
            public float Length;
            public bool Loop;
            public int Parameter;
            public bool? Value;
            public readonly List<KeyValuePair<float, string[]>> Events = new List<KeyValuePair<float, string[]>>();
            public readonly List<Type> Behaviours = new List<Type>();
        }

        internal readonly List<State> States = new List<State>();

        internal RuntimeAnimatorController(string name, string[] lines)
        {
            this.name = name;
            foreach (string line in lines)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 4 || words[0].StartsWith("#")) continue;
                string[] start = words[3].Split('=');
                var state = new State { Name = words[0], Length = float.Parse(words[1], CultureInfo.InvariantCulture), Loop = words[2] == "loop",
                    Parameter = Animator.StringToHash(start[0]), Value = start.Length > 1 ? bool.Parse(start[1]) : (bool?)null };
                for (int i = 4; i < words.Length; i++)
                {
                    string[] e = words[i].Split(new[] { ':' }, 3);
                    if (e.Length > 1) state.Events.Add(new KeyValuePair<float, string[]>(float.Parse(e[0], CultureInfo.InvariantCulture), e));
                    else foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                        if (asm.GetType(words[i]) != null) state.Behaviours.Add(asm.GetType(words[i]));
                }
                States.Add(state);
            }
        }

        // An event's argument: an int, a float, an asset ("@path") or the text itself.
        internal static object Argument(string[] e)
        {
            if (e.Length < 3) return null;
            int i;
            float f;
            if (int.TryParse(e[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            if (float.TryParse(e[2], NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
            return e[2].StartsWith("@") ? (object)Resources.Load(e[2].Substring(1)) : e[2];
        }
    }
}
