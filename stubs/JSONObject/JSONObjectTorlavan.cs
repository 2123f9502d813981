// Stand-in for the "JSON Object" library under the name JSONObjectTorlavan: working replacement (all members in JSONObjectBase).
public class JSONObjectTorlavan : JSONObjectBase<JSONObjectTorlavan>
{
    public JSONObjectTorlavan()
    {
    }

    public JSONObjectTorlavan(string json, int useWrapper = -2, bool printDebug = false, bool treatNumbersAsStrings = false)
    {
        Parse(json, printDebug, treatNumbersAsStrings);
    }
}
