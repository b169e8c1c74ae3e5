/*
 * Gets a priority list of product ids from remote storage, joins it with the billing plugin's
 * store product info, and also handles purchases, purchase restore, image downloads, feedback and
 * error reports. Each billing method connects, does its work and disconnects in a finally block,
 * so the plugin is disconnected after any outcome. Exceptions in the billing and download methods
 * are caught and passed to SendError, and the caller then gets an empty or partial list, false, or
 * nothing. Downloaded images are kept as Base64 strings in application properties under
 * product-based keys and saved once per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FollowerMonitor.Models;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using RestSharp;
using Xamarin.Forms;

namespace FollowerMonitor.Services
{
    public class FirebaseService : IFirebaseService
    {
        /// <summary>
        /// Parses the downloaded text into id-to-priority pairs, asks the store about those ids,
        /// and returns the items sorted by ascending priority. For example, "a,2;b,1" gives b
        /// before a. If the text can't be read or lists nothing, or the store won't connect, the
        /// list is empty. After a caught exception, the items gathered so far are still returned.
        /// </summary>
        public async Task<List<PurchaseItem>> GetPurchaseItemList()
        {
            var keyValues = new Dictionary<string, int>();
            var client = new RestClient("https://firebasestorage.googleapis.com/v0/b/sample-app.example/o/purchase%2Fpurchase_list_PRD.txt");
            var request = new RestRequest();
            request.Method = Method.GET;
            request.AddParameter("alt", "media");
            // This request uses the blocking Execute call, unlike the ExecuteAsync calls elsewhere
            // in the class.
            var responseKeyValueItem = client.Execute(request);

            if (responseKeyValueItem.IsSuccessful)
            {
                // Entries are separated by semicolons and each is "id,priority". An entry with no
                // comma, a non-numeric priority or a repeated id throws here, outside the try
                // block, so the exception reaches the caller.
                var values = responseKeyValueItem.Content.Split(';');
                foreach (var value in values)
                {
                    var item = value.Split(',');
                    keyValues.Add(item[0], Int32.Parse(item[1]));
                }
            }

            // With no ids there is nothing to look up, so the store is never connected.
            if (keyValues.Count == 0) return new List<PurchaseItem>();

            var purchaseItemList = new List<PurchaseItem>();
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();

                if (!connected)
                {
                    return new List<PurchaseItem>();
                }

                var productIdList = keyValues.Keys.ToList();
                // The store is queried in batches of at most ten ids. For example, 23 ids give the
                // ranges (0,10), (10,10) and (20,3), and Math.Min keeps the last range inside the
                // list.
                for (var i = 0; i < keyValues.Count; i = i + 10)
                {
                    var productIdArray = productIdList
                        .GetRange(i, Math.Min(10, keyValues.Count - i)).ToArray();
                    var purchaseItemsInfo =
                        await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIdArray);

                    // A null result is thrown so that the catch block reports it, and items from
                    // earlier batches are kept.
                    if (purchaseItemsInfo == null)
                        throw new Exception("GetProductInfoAsync returns null");

                    foreach (var info in purchaseItemsInfo)
                    {
                        // Items splits the id on dots, so "x.y" becomes ["x","y"]. Priority is
                        // looked up by the id the store returns, and an id missing from the
                        // dictionary throws and is reported.
                        purchaseItemList.Add(new PurchaseItem
                        {
                            Name = info.Name.Replace("(Social Media Follower Counter)", string.Empty),
                            Description = info.Description,
                            ProductId = info.ProductId,
                            Price = info.LocalizedPrice,
                            CurrencyCode = info.CurrencyCode,
                            Items = info.ProductId.Split('.').ToList(),
                            NewFlag = false,
                            Priority = keyValues[info.ProductId]
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // The failing step is named in SocialMediaName, and SocialMediaId is left empty
                // because no single product is involved.
                var sendError = new SendError
                    {ErrorMsg = e.Message, SocialMediaName = "Get Purchase Items", SocialMediaId = ""};
                await SendError(sendError);
            }
            finally
            {
                //Disconnect, it is okay if we never connected
                await billing.DisconnectAsync();
            }

            // OrderBy is a stable sort, so items with equal priority keep the order the store
            // returned them in.
            return purchaseItemList.OrderBy(o => o.Priority).ToList();
        }

        /// <summary>
        /// Returns the product ids of the in-app purchases the store reports. The list is empty if
        /// the store won't connect, returns null or throws.
        /// </summary>
        public async Task<List<string>> RestorePurchasedItem()
        {
            var purchasedItemList = new List<string>();
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();

                //check if we are connected
                if (!connected)
                {
                    //Couldn't connect
                    return purchasedItemList;
                }

                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                //check for null just incase
                if (purchases == null)
                {
                    // Throwing sends this case through the same error report, and the list stays
                    // empty.
                    throw new Exception("GetPurchasesAsync returns null");
                }
                else
                {
                    purchasedItemList = purchases.Select(o => o.ProductId).ToList();
                }
            }
            catch (Exception e)
            {
                var sendError = new SendError
                    {ErrorMsg = e.Message, SocialMediaName = "Restore Purchased Item", SocialMediaId = ""};
                await SendError(sendError);
            }
            finally
            {
                //Disconnect, it is okay if we never connected
                await billing.DisconnectAsync();
            }

            return purchasedItemList;
        }

        /// <summary>
        /// Returns true only when the store gives back a purchase in the Purchased state. A null
        /// purchase, any other state, a failed connection or an exception all give false. The
        /// payload is passed to PurchaseAsync unchanged.
        /// </summary>
        public async Task<bool> PurchaseItem(string productId, string payload)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();

                //check if we are connected
                if (!connected)
                {
                    //Couldn't connect
                    return false;
                }

                //try to purchase item
                var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, payload);

                //possibility that a null came through
                if (purchase == null)
                {
                    //did not purchase
                    return false;
                }
                else if (purchase.State == PurchaseState.Purchased)
                {
                    //purchased!
                    return true;
                }
            }
            catch (Exception e)
            {
                // The product id goes in SocialMediaId so the report shows which purchase failed.
                var sendError = new SendError
                    {ErrorMsg = e.Message, SocialMediaName = "User Purchase Item", SocialMediaId = productId};
                await SendError(sendError);
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            // Reached when the purchase is non-null but not Purchased, or after a caught
            // exception.
            return false;
        }

        /// <summary>
        /// Requests ten images numbered 0 to 9 for the product. For id "p", image 3 is at base +
        /// "p%2Fp3.png", where %2F is an encoded slash, and it is stored under the key "p3". Failed
        /// responses are skipped without a report, while an exception stops the remaining downloads
        /// and the save.
        /// </summary>
        public async Task DownloadNumberImage(string productId)
        {
            IRestResponse response = null;
            try
            {
                for (var i = 0; i < 10; i++)
                {
                    var client = new RestClient(Constants.ImageBaseUrl + productId + "%2F" + productId + i + ".png?alt=media");
                    var request = new RestRequest(Method.GET);
                    response = await client.ExecuteAsync(request);

                    if (response.IsSuccessful)
                    {
                        Application.Current.Properties[productId + i] = Convert.ToBase64String(response.RawBytes);
                    }
                }    
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception e)
            {
                var sendError = new SendError
                    {ErrorMsg = e.Message, SocialMediaName = "Download Number Image", SocialMediaId = productId};
                // response is whichever one was assigned last, so the details come from the most
                // recent completed request, which may not be the one that threw.
                if (response != null)
                {
                    sendError.ResponseErrorMsg = response.ErrorMessage;
                    sendError.ResponseContent = response.Content;
                    sendError.ResponseStatusCode = response.StatusCode.ToString();
                }

                await SendError(sendError);
            }
        }

        /// <summary>
        /// Downloads one preview image per id and stores it under the id itself. If the list is
        /// empty, it only saves the properties.
        /// </summary>
        public async Task DownloadPreviewImage(List<string> productIds)
        {
            IRestResponse response = null;

            try
            {
                foreach (var productId in productIds)
                {
                    var client = new RestClient(Constants.PreviewImageBaseUrl + productId + ".png?alt=media");
                    var request = new RestRequest(Method.GET);
                    response = await client.ExecuteAsync(request);

                    if (response.IsSuccessful)
                    {
                        Application.Current.Properties[productId] = Convert.ToBase64String(response.RawBytes);
                    }
                }
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception e)
            {
                var sendError = new SendError
                    {ErrorMsg = e.Message, SocialMediaName = "Download Preview Image", SocialMediaId = JsonConvert.SerializeObject(productIds)};
                if (response != null)
                {
                    sendError.ResponseErrorMsg = response.ErrorMessage;
                    sendError.ResponseContent = response.Content;
                    sendError.ResponseStatusCode = response.StatusCode.ToString();
                }

                await SendError(sendError);
            }
        }

        /// <summary>
        /// Sends the feedback as GET query parameters. It returns an empty string on success or
        /// RestSharp's ErrorMessage on failure.
        /// </summary>
        public async Task<string> SendFeedback(string email, string feedback)
        {
            var client = new RestClient("https://functions.sample-app.example/sendFeedback");
            var request = new RestRequest(Method.GET);
            request.AddParameter("appname", "FollowerCounter");
            request.AddParameter("email", email);
            request.AddParameter("feedback", feedback);

            var response = await client.ExecuteAsync(request);
            if (!response.IsSuccessful) return response.ErrorMessage;

            return string.Empty;
        }

        /// <summary>
        /// Sets AppName on the object passed in, then posts it as a JSON body. It returns an empty
        /// string on success. No exception here is caught, so one raised inside a caller's catch
        /// block leaves that caller.
        /// </summary>
        public async Task<string> SendError(SendError error)
        {
            error.AppName = "FollowerCounter";

            var client = new RestClient("https://functions.sample-app.example/sendError");
            var request = new RestRequest(Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddJsonBody(error);

            var response = await client.ExecuteAsync(request);
            if (!response.IsSuccessful) return response.ErrorMessage;

            return string.Empty;
        }
    }
}
