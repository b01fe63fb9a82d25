/// <summary>
/// Language of a set of terms. The names are data: they name the Language assets under
/// Resources/Languages and the spreadsheet columns. N is none.
/// </summary>
public enum LanguageCode
{
	N = 0,
	AF, AR, BA, BE, BG, CA, ZH, CS, DA, NL, EN, ET, FA, FI, FR, DE, EL, HE, HU, IS, ID, IT, JA, KO,
	LA, LT, NO, PL, PT, RO, RU, SH, SK, SL, ES, SW, TH, TR, UK, VI, ZH_TW, PT_BR, EN_GB, EN_US
}
