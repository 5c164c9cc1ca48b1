// Stand-in for Ink's runtime (ink-engine-runtime), written for this project: it implements only what the
// project calls. The story's global variables (VAR), by name.
using System.Collections;
using System.Collections.Generic;

namespace Ink.Runtime
{
    public class VariablesState : IEnumerable<string>
    {
        readonly Story story;

        internal VariablesState(Story story) { this.story = story; }

        /// <summary>
        /// A global's value (int, float, string, bool, or Path for a divert target); null when not declared.
        /// Setting a changed value calls that variable's observers.
        /// </summary>
        public object this[string variableName]
        {
            get => story.state.globals.TryGetValue(variableName, out var v) ? v : null;
            set
            {
                if (!story.state.globals.ContainsKey(variableName))
                    throw new StoryException("Cannot assign to a variable (" + variableName + ") that hasn't been declared in the story");
                story.SetGlobal(variableName, Normalize(value), fromStory: false);
            }
        }

        static object Normalize(object value)
        {
            switch (value)
            {
                case int _: case float _: case string _: case bool _: case Path _: return value;
                case long l: return (int)l;
                case double d: return (float)d;
                default: throw new StoryException("Invalid value passed to VariableState: " + (value?.ToString() ?? "null"));
            }
        }

        /// <summary>The names of the global variables, in declaration order.</summary>
        public IEnumerator<string> GetEnumerator() => new List<string>(story.state.globals.Keys).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
