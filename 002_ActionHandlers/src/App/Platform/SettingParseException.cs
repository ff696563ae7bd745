namespace App.Platform
{
    using System;

    /// <summary>
    /// Thrown when a stored setting text names no known value.
    /// </summary>
    public class SettingParseException : ArgumentException
    {
    }
}
