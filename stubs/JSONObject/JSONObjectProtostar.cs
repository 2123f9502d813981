// Stand-in for the "JSON Object" library under the name JSONObjectProtostar: working replacement (all members in JSONObjectBase).
public class JSONObjectProtostar : JSONObjectBase<JSONObjectProtostar>
{
}
