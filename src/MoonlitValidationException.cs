/*
 * A message-only exception; the tests expect a run failing with it not to refire.
 */
using System;

namespace Moonlit
{
    public class MoonlitValidationException : Exception
    {
        public MoonlitValidationException(string message) : base(message)
        {
        }
    }
}
