namespace CalroVex.CommonComponents.FormHelper
{
	/// <summary>Marks a helper that binds a form's controls to scalars</summary>
	public interface IScalarFormControlHelper
	{
	}
}
