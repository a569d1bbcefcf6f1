/*
 * Compares Parse rows by ObjectId, against another row or a bare id; a null other row never
 * matches.
 */
using Parse;

public static class ParseObjectExtensions
{
    public static bool HasSameId(this ParseObject a, ParseObject b)
    {
        return b != null && a.ObjectId == b.ObjectId;
    }

    public static bool HasSameId(this ParseObject a, string objectId)
    {
        return a.ObjectId == objectId;
    }
}
