// The Android side's jobs (device data, shop, Facebook, alarms), run as the example runs them
// with the platform reported as Android, against the activity stand-in; and PhoneData's reply parsing.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Key = MapPreferences.MapPreferencesEnum;

public class AndroidTests : TestHost
{
	// The activity stand-in, recording each call the game makes; Late holds the device reply back.
	class Phone : AndroidActivity
	{
		/// <summary>
		/// Each call is stored as "method(arg1,arg2)" with the arguments joined by commas, so tests
		/// can match a whole entry such as "GetPhoneData()" or a prefix such as "InAppBuyItem_U".
		/// </summary>
		public readonly List<string> Calls = new List<string>();
		/// <summary>
		/// While true, GetPhoneData does nothing, so the device reply stays held back until a test
		/// clears it and calls GetPhoneData again.
		/// </summary>
		public bool Late;
		public override void Call(string method, object[] args)
		{
			Calls.Add(method + "(" + string.Join(",", args) + ")");
			base.Call(method, args);
		}
		public override void GetPhoneData() { if (!Late) base.GetPhoneData(); }
	}

	readonly Phone phone = new Phone();
	/// <summary>
	/// A copy rather than the same array, so changes made to the static price list during a test
	/// show up when it is compared with this copy, and Dispose can put the original values back.
	/// </summary>
	readonly string[] prices = (string[])ConstantObj.priceList.Clone();

	public AndroidTests()
	{
		// xUnit makes a new instance for each test, so each test points the static Current at its
		// own fresh phone with an empty call list.
		AndroidActivity.Current = phone;
	}

	/// <summary>
	/// Restores the statics that tests change (the price list, and the purchase flag cleared in the
	/// test without in-app purchase) before the base cleanup; only then does any logged error fail
	/// the test.
	/// </summary>
	public override void Dispose()
	{
		ConstantObj.priceList = prices;
		ConstantObj.g_bIsIAP = true;
		base.Dispose();
		Assert.Empty(errors);
	}

	/// <summary>
	/// The controller's loginInfo value; it stays empty until the device reply has arrived.
	/// </summary>
	static string LoginInfo => (string)Get(GameController.GetInstance(), "loginInfo");
	/// <summary>
	/// The first six counts of m_Items, in the same order as the reward columns listed in the
	/// paid-bundle test.
	/// </summary>
	static int[] Items => HttpSocket.GetInstance().m_Items.Take(6).ToArray();

	[Fact]
	public void DeviceReplyFillsPhoneDataAndTheLoginWaitsForIt()
	{
		StartServer();
		// Holds the reply back while the lobby opens, so the login string must still be empty at
		// the next check.
		phone.Late = true;
		phone.DeviceId = "dev42";
		phone.SimCountry = "kr";
		OpenLobby(start: false);
		Assert.Contains("GetPhoneData()", phone.Calls);
		Assert.Equal("", LoginInfo);
		phone.Late = false;
		// Delivers the held reply by hand; the device id and SIM country set above then appear in
		// the expected login string.
		phone.GetPhoneData();
		Engine.Run(2);
		Assert.Equal("dev42,Alice,0,14,kr,en_US,Stand-in Phone,player@example.com,kr,0,", LoginInfo);
		Assert.Equal("kr", Saved(Key.Country));	// the empty saved country took the SIM's
		Assert.True(HttpSocket.GetInstance().isLogin);
	}

	// Each way into the shop: the item shown, a bundle holding it, the store's prices; buying unpaid grants nothing.
	[Theory]
	[InlineData(0, "5 Lives", "Five more lives", "click LobbyBtnstingplus")]
	[InlineData(1, "3 Shuffles", "Three Shuffle items", "click LobbyBtnStart", "click PurchaseButton#1")]
	[InlineData(0, "5 Lives", "Five more lives", "click LobbyBtnStart", "click InvenBtnStart", "wait 70", "click ResultBtnRetry")]
	public void ShopShowsAnItemAndABundleAtTheStorePricesAndUnpaidGrantsNothing(int item, string title, string help, params string[] route)
	{
		StartServer();
		// Only the third case has more than two route steps, and it is the only one that starts
		// with a single life.
		if (route.Length > 2) GameController.GetInstance().SetPlayerData(Key.Lifes, 1);	// the game takes the last life
		OpenLobby();
		Do(route);
		// The bundle index the panel chose; it must lie in 7 to 27 and give a positive reward for
		// the item shown, which is how the test proves the bundle holds that item.
		int bundle = (int)Get(Object.FindObjectOfType(typeof(PurchasePanel)), "m_PackageItem");
		// Only the start of the help text is compared, as many characters as the expected string
		// has.
		Assert.Equal((title, help), (Text("PurchaseItems0/Title"), Text("PurchaseItems0/Content").Substring(0, help.Length)));
		Assert.InRange(bundle, 7, 27);
		Assert.True(ConstantObj.g_nItemRewords[bundle, item] > 0);
		// The item's enum name doubles as its sprite name; it must show on an active icon outside
		// the single-item panel, that is, in the bundle's list.
		string itemSprite = ((ConstantObj.ItemPackageIndexes)item).ToString();
		Assert.Contains(itemSprite, Engine.Objects.Where(g => g.activeInHierarchy && g.name.StartsWith("Icon") && g.transform.parent.name != "PurchaseItems0")
			.Select(g => g.GetComponent<UISprite>().spriteName));
		// Shown prices must be the phone's prices looked up by product id, not the default price
		// list.
		Assert.Equal(phone.Prices[ConstantObj.productIDList[item]], Text("PurchaseOneButton/Price"));
		Assert.Equal(phone.Prices[ConstantObj.productIDList[bundle]], Text("PurchasePackageButton/Price"));
		// These test buttons stay hidden while in-app purchase is on, which Dispose makes the
		// default again.
		Assert.False(Shown("PurchaseTest0") || Shown("PurchaseTest1"));
		int hp = PlayerData.GetInstance().hp;
		// Paid is not set in this test, so the store call is made but no payment comes back; lives
		// and all six item counts must stay as they were (new int[6] is six zeros).
		Host.Command("click PurchasePackageButton");
		Assert.Contains("InAppBuyItem_U(" + ConstantObj.productIDList[bundle] + ")", phone.Calls);
		Assert.False(Shown("PurchasePanel"));
		Assert.Equal(hp, PlayerData.GetInstance().hp);
		Assert.Equal(new int[6], Items);
	}

	[Fact]
	public void PaidBundleGrantsAndSavesItsLivesAndItems()
	{
		StartServer();
		phone.Paid = true;
		OpenLobby();
		Host.Command("click LobbyBtnstingplus");
		int bundle = (int)Get(Object.FindObjectOfType(typeof(PurchasePanel)), "m_PackageItem");
		Host.Command("click PurchasePackageButton");
		int Reward(ConstantObj.ItemPackageIndexes column) => ConstantObj.g_nItemRewords[bundle, (int)column];
		// The starting five lives plus the bundle's life reward; with a reward of 3, for example,
		// hp would be 8 and the saved value "8".
		int lives = 5 + Reward(ConstantObj.ItemPackageIndexes.Life);
		Assert.True(lives > 5);
		Assert.Equal((lives, lives.ToString()), (PlayerData.GetInstance().hp, Saved(Key.Lifes)));
		var items = new[] { ConstantObj.ItemPackageIndexes.Shuffle, ConstantObj.ItemPackageIndexes.Line, ConstantObj.ItemPackageIndexes.Combo,
			ConstantObj.ItemPackageIndexes.Hint, ConstantObj.ItemPackageIndexes.Time, ConstantObj.ItemPackageIndexes.Box }.Select(Reward).ToArray();	// Items order
		Assert.True(items.Sum() > 0);
		// Server-side counts for item slots 1 to 6 must match the bundle's rewards in the same
		// order.
		Assert.Equal(items, Enumerable.Range(1, 6).Select(i => int.Parse(ServerItem(HttpSocket.GetInstance().GetPlayerKey(), i))));
		// Each save's reply carries every count and the saves run at once, so the counts are read after a restart.
		OpenLobby();
		Assert.Equal(items, Items);
	}

	[Fact]
	public void WithoutInAppPurchaseTheTestButtonsGrantDirectly()
	{
		StartServer();
		// Turns in-app purchase off, which makes the test buttons visible; Dispose sets it back
		// on.
		ConstantObj.g_bIsIAP = false;
		OpenLobby();
		Host.Command("click LobbyBtnstingplus");
		Host.Command("click PurchaseTest0");
		Assert.Equal((10, "10"), (PlayerData.GetInstance().hp, Saved(Key.Lifes)));
		// No store purchase call may have been made at all.
		Assert.DoesNotContain(phone.Calls, c => c.StartsWith("InAppBuyItem_U"));
		Assert.False(Shown("PurchasePanel"));
	}

	[Fact]
	public void FacebookLoginNamesThePlayerLogsInWithTheIdAndHidesTheButton()
	{
		OpenLobby(start: false);
		Host.Command("click StartFBloginBtn");
		Engine.Run(2);
		Assert.Equal("Test User", PlayerData.GetInstance().m_name);
		Assert.Equal("http://graph.facebook.com/100000000000000000/picture", FacebookManager.GetInstance().MyFacebookPictureUrl);
		Assert.EndsWith(",Alice,0,14,us,en_US,Stand-in Phone,player@example.com,us,1,100000000000000000", LoginInfo);
		Assert.False(Shown("StartFBloginBtn"));
	}

	[Fact]
	public void LobbyTestButtonsReachFacebook()
	{
		phone.FriendIds.AddRange(new[] { "2001", "2002" });
		OpenLobby();
		Host.Command("click LobbyBtnTest2");
		Engine.Run(2);
		Assert.False(Shown("LobbyBtnTest2"));
		// Cleared so that the check below shows that none of the later clicks logged in again.
		SetField(GameController.GetInstance(), "loginInfo", "");
		foreach (int i in new[] { 4, 5, 6, 7, 8, 9, 3, 2 }) Host.Command("click LobbyBtnTest" + i);
		Engine.Run(2);
		Assert.Equal("", LoginInfo);	// the profile reply logs in once a run
		Assert.True(Shown("LobbyBtnTest3"));
		// Single fails unless exactly one screenshot file was written.
		string png = Directory.GetFiles(TempDir, "screenshot*.png").Single();
		// The first four bytes of the PNG file signature.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(png).Take(4));
		Assert.Equal(new[] { "facebook post test", png, "100000000000000000 | Unity3D Facebook Android | Request Brag!! | http://img.podgate.com/content/photo/2012/0101/13401445693104781.jpg" }, phone.Posts);
		Assert.Contains("FriendList_U()", phone.Calls);
		Assert.Contains("Facebook: invited 2001,2002: Facebook Android Invite Friend test", logs);
		Assert.Contains("Facebook: invited 100000000000000001: Facebook Android Invite Friend test", logs);
		// Of the calls whose names start with "Log", the order must be login, logout, login.
		Assert.Equal(new[] { "Login_U", "Logout_U", "Login_U" }, phone.Calls.Select(c => c.Split('(')[0]).Where(c => c.StartsWith("Log")));
	}

	[Fact]
	public void LosingALifeSetsTheRefillAlarmAndFullLivesReleaseIt()
	{
		StartServer();
		phone.Paid = true;
		OpenLobby();
		Host.Command("click LobbyBtnStart");
		Host.Command("click InvenBtnStart");
		Host.Command("wait 4");
		// One life down from the starting five after a game has been started.
		Assert.Equal(4, PlayerData.GetInstance().hp);
		Assert.True(phone.AlarmSet);
		Assert.InRange(phone.AlarmSeconds, 715, 720);
		Host.Command("key escape");
		Host.Command("click PauseBtnEnd");
		Host.Command("click LobbyBtnstingplus");
		Host.Command("click PurchaseOneButton");
		// The four remaining lives plus the single item's five gives 9; with lives full the alarm
		// must be cleared.
		Assert.Equal(9, PlayerData.GetInstance().hp);
		Assert.False(phone.AlarmSet);
	}

	[Theory]
	[InlineData("RetrivePhoneData", "en_US,Pixel, 8,14,dev,us,a@b.c")]	// a comma inside a field: seven fields
	[InlineData("InAppGetPriceResult", "item00/USD/1.00")]
	[InlineData("InAppGetPriceResult", "item00=USD 1.00")]
	[InlineData("InAppConsumeResult_J", "7,order1,item00,0,token1")]	// not a success
	[InlineData("InAppConsumeResult_J", "0,order1,item00")]				// too few fields
	public void RepliesOfTheWrongShapeChangeNothing(string method, string reply)
	{
		var data = PhoneData.GetInstance();
		// The malformed reply goes straight to PhoneData; nothing may change: it stays
		// uninitialised, the prices match the saved copy and hp stays at the starting five.
		data.SendMessage(method, reply);
		Assert.False(data.IsInited());
		Assert.Equal(prices, ConstantObj.priceList);
		Assert.Equal(5, PlayerData.GetInstance().hp);
	}
}
