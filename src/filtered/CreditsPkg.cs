using UnityEngine;

/// <summary>
/// Data holder for a credits pack in the shop. Qnt is the amount granted on purchase.
/// </summary>
public class CreditsPkg
{
	// informazioni del pack (credits)
	private string _pkgId = null;
	private int _creditsQnt = 0;
	private string _pkgDesc = null;
	private Texture2D _pkgImg = null;
	private string _formattedPrice = null;	
	private string _name = null;
	private bool _isDeal = false;

	public CreditsPkg() 
	{ }

	/// <summary> Costruttore standard del creditsPkg. </summary>
	/// <param name="qnt">Crediti inclusi nel pack.</param>
	/// <param name="desc">Descrizione del pack.</param>
	/// <param name="fPrice">Prezzo formattato in unitŕ di misura locale.</param>
	/// <param name="imgUri">URI dell'immagine scaricabile associata al pack.</param>
	public CreditsPkg (string pkgId, int qnt, string desc, string fPrice, string name, string imgUri = null)
	{
		_pkgId = pkgId;
		_pkgDesc = desc;
		_creditsQnt = qnt;
		_formattedPrice = fPrice;
		_name = name;

		if (!string.IsNullOrEmpty (imgUri))
		{
		}
	}

	public string Id
	{
		get { return _pkgId; }
		set { _pkgId = value; }
	}

	public int Qnt {
		get { return _creditsQnt; }
		set { _creditsQnt = value; }
	}

	public string Desc {
		get { return _pkgDesc; }
		set { _pkgDesc = value; }
	}

	public Texture2D Img {
		get { return _pkgImg; }
		set { _pkgImg = value; }
	}

	public string FormattedPrice {
		get { return _formattedPrice; } 
		set { _formattedPrice = value; }
	}

	public string Name {
		get { return _name; } 
		set { _name = value; }
	}

	public bool IsDeal {
		get { return _isDeal; } 
		set { _isDeal = value; }
	}

	/// <summary>
	/// Only the description and price change; the id, quantity and name are kept.
	/// </summary>
	public void UpdateData (string desc, string formattedPrice, string imgUri = null)
	{
		_pkgDesc = desc;
		_formattedPrice = formattedPrice;

		if (!string.IsNullOrEmpty (imgUri))
		{
		}
	}
}
