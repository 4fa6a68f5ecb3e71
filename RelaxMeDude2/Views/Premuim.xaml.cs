/*
 * Lets the user buy a weekly, monthly or yearly subscription through the in-app billing plugin,
 * and restore one on iOS. Each buy button passes a product id to PurchaseItem. PurchaseItem
 * connects to the store and makes the purchase. When a purchase comes back, it marks every stored
 * mixer, story and slider item as purchased in the application properties. WasItemPurchased
 * connects the same way and looks for a product id among the store's subscriptions. Both methods
 * disconnect in a finally block, so every connect attempt is paired with a disconnect whatever the
 * outcome.
 */
namespace RelaxMeDude2.Views
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Xml.Serialization;
	using global::Xamarin.Forms;
	using global::Xamarin.Forms.Xaml;
	using Newtonsoft.Json;
	using Plugin.InAppBilling;
	using Plugin.InAppBilling.Abstractions;
	using RelaxMeDude2.Models;
	using ItemType = Plugin.InAppBilling.Abstractions.ItemType;
	
	
	[Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class Premuim : global::Xamarin.Forms.ContentPage
	{

		public Premuim ()
		{
			this.InitializeComponent();
		}

		private async void Weekly_Clicked(object sender, System.EventArgs e)
		{
			await PurchaseItem("com.sleep.sound.weekly","mypayload");
		}
		private async void Monthly_Clicked(object sender, System.EventArgs e)
		{
			await PurchaseItem("com.sleep.sound.monthly","mypayload");
		}
		private async void Yearly_Clicked(object sender, System.EventArgs e)
		{
			await PurchaseItem("com.sleep.sound.yearly","mypayload");
		}
		private async void RestorePurchases_Clicked(object sender,EventArgs e)
        {
            // Restore runs only on iOS and checks the weekly product id; on other platforms the
            // tap does nothing.
            if (Device.RuntimePlatform == "iOS")
            {
                await WasItemPurchased("com.sleep.sound.weekly");
            }
        }
		private void BackButton_Clicked(object sender, System.EventArgs e)
		{
			Navigation.PopModalAsync();
		}
		public async Task<bool> PurchaseItem(string productId,string payload)
		{



			var billing = CrossInAppBilling.Current;
			try
			{
				// The store must be connected before purchasing; if it is not, the user is alerted
				// and false is returned, and the finally block still disconnects.
				var connected = await billing.ConnectAsync(ItemType.Subscription);

				if (!connected)
				{
					await DisplayAlert("Alert", "Could not connect, try again!", "Ok");
					return false;


				}
				//try to purchase item
				var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, payload);
				if (purchase != null) {
					// Each list is read from a JSON string property, so these three keys must
					// already exist in Application.Current.Properties. A missing key throws into
					// the catch below before any flag or property is changed.
					var list1 =new List<MixerModel>( JsonConvert.DeserializeObject<List<MixerModel>>(Application.Current.Properties["MIXER_DATA"].ToString()));
					var list2 =new List<ItemModel>( JsonConvert.DeserializeObject<List<ItemModel>>(Application.Current.Properties["MY_STORY"].ToString()));
					var list3 =new List<SliderModel>( JsonConvert.DeserializeObject<List<SliderModel>>(Application.Current.Properties["MY_SLIDER_CONTENT"].ToString()));
					foreach(var mixx in list1)
					{
						mixx.IsItemPurchased = true;
					}	
					foreach(var mixx in list2)
					{
						mixx.IsItemPurchased = true;
					}	
					foreach(var mixx in list3)
					{
						mixx.IsItemPurchased = true;
					}	
					Application.Current.Properties["MIXER_DATA"] = JsonConvert.SerializeObject(list1);
					Application.Current.Properties["MY_STORY"] = JsonConvert.SerializeObject(list2);
					Application.Current.Properties["MY_SLIDER_CONTENT"] = JsonConvert.SerializeObject(list3);
					// The rewritten lists and HAS_SUBSCRIPTION are persisted together by
					// SavePropertiesAsync, so the unlocked state survives a restart.
					Application.Current.Properties["HAS_SUBSCRIPTION"] = true;
					await Application.Current.SavePropertiesAsync();
					// Sets the static flag on HomePage so its content is reloaded with the
					// unlocked items.
					HomePage.NeedToreloadPage = true;





				}


			}
			catch (InAppBillingPurchaseException)
			{
			}
			catch (Exception)
			{

			}
			finally
			{
				await billing.DisconnectAsync();
			}

			return true;
		}

		public async Task<bool> WasItemPurchased(string productId)
		{
			var billing = CrossInAppBilling.Current;
			try
			{
				var connected = await billing.ConnectAsync(ItemType.Subscription);

				if (!connected)
				{
					await DisplayAlert("Alert", "Could not connect to service, try again", "Ok");
					return false;
				}
				var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
				// A null purchase list counts as no match through the ?? false, so the user sees
				// the not-subscribed message instead of hitting a null error.
				if (purchases?.Any(p => p.ProductId == productId) ?? false)
                {
                    await DisplayAlert("Restore", "Subscrition restored successfully", "Ok");
                    return true;
                }
                else
                {
                    await DisplayAlert("Restore", "You have not subscribe any plan!", "Ok");
                    return false;
                }
          
            
			}
			catch (InAppBillingPurchaseException )
			{
                await DisplayAlert("Error", "Subscrition failed due to unkown error, try again", "Ok");
                 
			}
			catch (Exception)
			{
                await DisplayAlert("Error", "Subscrition failed due to unkown error, try again", "Ok");
                 
            }
			finally
			{
				await billing.DisconnectAsync();
			}
			return false;
		}
		private void Link1_Tapped(object sender, System.EventArgs e)
		{
			
		}
		private void Link2_Tapped(object sender, System.EventArgs e)
		{
			
			
		}
	}
}
