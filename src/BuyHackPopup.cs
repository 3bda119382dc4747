/*
 * Popup for buying a hack part: Activate stores the sale, fills name, description, owned count and
 * icon, and builds one button per package. UpdateCount rereads the owned count and punches the
 * label.
 */
using UnityEngine; 
using UnityEngine.UI;
	
public class BuyHackPopup : PanelWindow 
{
	public Text titleLabel;
	public Text descriptionLabel;
	public Text amountLabel;
	public Collection partCollection;
	public Collection packageCollection;

	private HackForSale sale;

	public static BuyHackPopup instance;

	public override void Prepare()
	{
		instance = this;
		// The label is set up with iTween here so UpdateCount can punch it later.
		iTween.Init(amountLabel.gameObject);
		base.Prepare();
	}

	private void Refresh()
	{
		titleLabel.text = NanoPart.Name(sale.hackPartNo);
		descriptionLabel.text = NanoPart.Description(sale.hackPartNo);
		amountLabel.text = NanoPart.PartCount(sale.hackPartNo).ToString();
		PartIcon icon = partCollection.GetFirstObject<PartIcon>();
		icon.Init(sale.hackPartNo, false, 0, false, 1, 1);
		// Each button receives the sale and its package index.
		HackPackageButton[] buttons = packageCollection.Create<HackPackageButton>(sale.packages.Length, false);
		for (int i = 0; i < buttons.Length; ++i)
		{
			buttons[i].Init(sale, i);
		}
	}

	public void UpdateCount()
	{
		amountLabel.text = NanoPart.PartCount(sale.hackPartNo).ToString();
		amountLabel.gameObject.PunchGO(1.5f);
	}

	public static void Activate(HackForSale sale)
	{
		instance.sale = sale;
		instance.Refresh();
		instance.master.popups.Show(PopupId.buyHackPopup, true);
	}
}
