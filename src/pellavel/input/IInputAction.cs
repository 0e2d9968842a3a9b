using InControl;

namespace pellavel.input
{
	/// <summary>
	/// A named button action and its bindings, by binding index.
	/// </summary>
	public interface IInputAction
	{
		string actionName { get; }
		bool changed { get; }
		bool down { get; }
		string GetBindingName(int bindingIndex);
		BindingSourceType GetBindingSourceType(int bindingIndex);
		int GetBindingValue(int bindingIndex);
	}
}
