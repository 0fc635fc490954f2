/// <summary>
/// Lists three login behaviors as named constants, valued 0 to 2 by declaration order.
/// </summary>
public enum FacebookSessionLoginBehavior {
	SSO_ONLY,
	SSO_WITH_FALLBACK,
	SUPPRESS_SSO
}
