/*
 * Exception type that carries only a message, which goes straight to the base Exception.
 */
using System;

namespace VoiceChanger.Core.Exceptions;

public class KnowException:Exception
{
    public KnowException(string message): base(message) 
    {
    
    }
}
