/*
 * Exception type derived from PlatformException that only forwards message and inner exception.
 */
using System;

namespace App.Platform
{
  public class StoreException : PlatformException
  {
    public StoreException() { }
    public StoreException(string message) : base(message) { }
    public StoreException(string message, Exception ex) : base(message, ex) { }
  }
}
