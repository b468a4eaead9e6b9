using System;

/// Undefined options are set as follows: -1 for the value of CustomOrder
/// <summary>
/// Base class of the annotations, which allow the customization of the generic configuration UI
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class EditorAttribute : RecursiveAttributeBase
{
	/// Name of the input value, to be used as a parameter name, property name, UI lables, etc.
	public string Name;

	/// Description of the value, to be used as hints, description text, etc.
	public string Description;

	/// Name of the group which should contain the editor of the value
	public string Group;

	/// Instructs Giants configurators to render entries and properties of the struct/class object in one line (in a table-like layout)
	public bool InlineFields;

	/// Hides entry/property/field label
	public bool NoLabel;

	/// Instructs Giants configurators to render all the contents of an collection (array or IList) in a single GUI entry (row) - all the elements the collection has. Use this for collections like Vector3, Color etc.
	public bool CollapseEntries;

	/// Determines if the giants configurators should start with the subtree displayed after they are displayed
    public ExpandState Expand;

    /// Value for custom ordering of entries, the higher value the first to appear
    public sbyte CustomOrder = -1;
}

/// Attributes which binds a specific input type to object's serializable member, eg. a simple text input or a slider.
/// <seealso cref="TextBoxEditorAttribute">An attribute to bind a "text box" for value input to an object's member.</seealso>
/// <seealso cref="SliderEditorAttribute">An attribute to bind a "slider" for value input to an object's member.</seealso>
public abstract class EditorBindingAttribute : EditorAttribute { }

/// <summary>
/// Binds a "row" of inputs for all direct member of the instance objects. A row input consists of multiple columns, in the same order as the object's layout
/// </summary>
public class RowStyleEditor : Attribute { }

/// <summary>
/// Excludes the annotated member from the generated settings editor.
/// </summary>
public sealed class HideInEditorAttribute : Attribute { }

/// <summary>
/// Binds a simple text box as an input for the value specified
/// Input string value automatically converts to uppercase
/// <example>IAnXMLParsableType value</example>
/// </summary>
public class UppercaseEditorAttribute : EditorBindingAttribute { }

/// <summary>
/// Binds a simple slider - a value input control - to a specified value.
/// All input values are clamped in range [<see cref="Min"/>, <see cref="Max"/>]
/// </summary>
public class SliderEditorAttribute : EditorBindingAttribute
{
	/// <summary>
	/// Min is expected to be no larger than Max; the constructor does not check it.
	/// </summary>
	public SliderEditorAttribute(float min, float max)
	{
		Max = max;
		Min = min;
	}

	// Minimum input range value
	public float Min;

	// Maximum input range value
	public float Max;
}

/// <summary>
/// Indicates that the following reference member may be null
/// </summary>
public sealed class AllowNullAttribute : Attribute { }

/// <summary>
/// Binds an input box for the value specified
/// </summary>
public class TextBoxEditorAttribute : EditorBindingAttribute { }

/// <summary>
/// Indicates that the following reference member may not be null and must be initialized with some value
/// </summary>
public class MandatoryEditorAttribute : EditorBindingAttribute { }
/// <summary>
/// Counterpart of MandatoryEditorAttribute, for a value that may be left unset.
/// </summary>
public class OptionalEditorAttribute : EditorBindingAttribute { }

/// <summary>
/// <example>long time in ticks</example>
/// </summary>
public class TimeSpanEditorAttribute : EditorBindingAttribute { }

/// <summary>
/// <example>returns float</example>
/// </summary>
public class TimeRateEditorAttribute : EditorBindingAttribute { }

/// <summary>
/// Because of this usage attribute, BucketValuesAttribute can only be applied to enum types.
/// </summary>
[AttributeUsage(AttributeTargets.Enum)]

/// <summary>
/// <example>should have static method Bucket<VALUETYPE> BucketInstance { get }</example>
/// </summary>
public class BucketValuesAttribute : Attribute { }

/// <summary>
/// <example>visual studio shows: "timeInTicks = 8.00:00, timeInSeconds = 691200, timeInTicks = 691200000"</example>
/// </summary>
public class TimeInTicksEditorAttribute : EditorBindingAttribute { }
