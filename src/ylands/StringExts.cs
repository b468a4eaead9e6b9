namespace ylands
{
    public static class StringExts
    {
        /// <summary>
        /// The string with the character at index replaced, e.g. ("Name", 0, 'n') gives "name".
        /// </summary>
        public static string SetCharacterAt(this string text, int index, char character)
        {
            var chars = text.ToCharArray();
            chars[index] = character;
            return new string(chars);
        }
    }
}
