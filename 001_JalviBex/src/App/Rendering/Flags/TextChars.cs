using System;


namespace App.Rendering.Flags
{
    public sealed class TextChars
    {
        public const string NewLine = "\r\n";
        public const char Space = ' ';
        public const char CarriageReturn = '\r';
        public const char LineFeed = '\n';
        public const char Backspace = '\b';
        public const char FormFeed = '\f';
        public const char Tab = '\t';
        public const char VerticalTab = '\v';
        public const char Null = '\0';
        public const char Quote = '"';

        private TextChars()
        {
        }
    }
}
