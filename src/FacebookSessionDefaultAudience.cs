/// <summary>
/// Names four audience choices as constants, valued None=0 through Everyone=3 in declaration order.
/// </summary>
public enum FacebookSessionDefaultAudience {
	None,
	OnlyMe,
	Friends,
	Everyone
}
