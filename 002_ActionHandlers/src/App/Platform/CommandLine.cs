namespace App.Platform
{
    using System;

    /// <summary>
    /// The program's command line arguments, given as "/name value" or "/name:value".
    /// </summary>
    internal sealed class CommandLine
    {
        private readonly string[] args;

        public CommandLine(string[] args)
        {
            this.args = args ?? new string[0];
        }

        /// <returns>The value given for the name, or null when the name is absent.</returns>
        public string GetValue(string name)
        {
            for (int i = 0; i < this.args.Length; i++)
            {
                string arg = this.args[i];
                if (string.Compare(arg, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i + 1 < this.args.Length ? this.args[i + 1] : "";
                }
                if (arg.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                {
                    return arg.Substring(name.Length + 1);
                }
            }
            return null;
        }
    }
}
