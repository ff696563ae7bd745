/*
 * Exception type derived from PlatformException; its three constructors pass message and inner
 * exception straight on.
 */
using System;

namespace App.Platform
{
  public class StoreLookupException : PlatformException
  {
    public StoreLookupException() { }
    public StoreLookupException(string message) : base(message) { }
    public StoreLookupException(string message, Exception ex) : base(message, ex) { }
  }
}
