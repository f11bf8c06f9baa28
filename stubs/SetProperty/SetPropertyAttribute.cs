// Stand-in for the SetProperty asset's attribute: [SetProperty("Name")] on a serialized field names the
// property the inspector sets it through. Nothing here has an inspector: the name is not kept.
using UnityEngine;

public class SetPropertyAttribute : PropertyAttribute
{
    public SetPropertyAttribute(string name)
    {
    }
}
