namespace Cylevo.Sys.Addresser
{
	/// <summary>
	/// Вид фасада адресной привязки.
	/// </summary>
	public enum FacadeType
	{
		None,
		Local
	}

	/// <summary>
	/// Классификатор адресной привязки.
	/// </summary>
	public enum ClassifierType
	{
		None
	}
}
