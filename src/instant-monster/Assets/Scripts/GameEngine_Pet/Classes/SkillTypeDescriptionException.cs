/*
 * An Exception subclass with only the usual empty, message and message-plus-inner constructors,
 * each passing its arguments to the base.
 */
using System;

namespace GameEngine_Pet.Classes
{
    public class SkillTypeDescriptionException : Exception
    {
        public SkillTypeDescriptionException() { }
        public SkillTypeDescriptionException(string message) : base(message) { }
        public SkillTypeDescriptionException(string message, Exception inner) : base(message, inner) { }
    }
}
