/*
 * Serves translatable strings from two parallel arrays, pairing ids[i] with strings[i]. The count
 * comes from the id array, and an index outside either array throws IndexOutOfRangeException.
 */
namespace ylands
{
    public class SimpleTranslatableDefinition : ITranslatableDataDefinition
    {
        private string[] _ids;
        private string[] _strings;

        public SimpleTranslatableDefinition (string[] ids, string[] strings)
        {
            _ids = ids;
            _strings = strings;
        }

        public int GetTranslatableStringCount()
        {
            return _ids.Length;
        }

        public string GetTranslatableString(int stringID)
        {
            return _strings[stringID];
        }

        public string GetTranslatableID(int stringID)
        {
            return _ids[stringID];
        }
    }
}
