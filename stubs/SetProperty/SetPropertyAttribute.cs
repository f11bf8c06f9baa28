// Stand-in for the SetProperty asset's attribute: [SetProperty("Name")] on a serialized field names the
// property the inspector sets it through. Nothing here has an inspector: the attribute keeps the name.
using UnityEngine;

public class SetPropertyAttribute : PropertyAttribute
{
    public string Name { get; private set; }

    public SetPropertyAttribute(string name)
    {
        Name = name;
    }
}
