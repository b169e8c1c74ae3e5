/*
 * Implements the same interface with fixed data and no billing connection: three hard-coded
 * purchase items, two restored ids and a purchase that always succeeds. The two image downloads
 * are the same code as in FirebaseService, fetching from the same constants into application
 * properties. SendFeedback and SendError throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FollowerMonitor.Models;
using Newtonsoft.Json;
using RestSharp;
using Xamarin.Forms;

namespace FollowerMonitor.Services
{
    public class MockFirebaseService : IFirebaseService
    {
        /// <summary>
        /// The method is marked async but never awaits, so it runs synchronously and returns a
        /// completed task. "no_ads" has an empty Items list, and each of the other two lists only
        /// its own id. Priority is not set.
        /// </summary>
        public async Task<List<PurchaseItem>> GetPurchaseItemList()
        {
            return new List<PurchaseItem>
            {
                new PurchaseItem()
                {
                    Name = "Remove Ads",
                    Description = "Remove Ads",
                    ProductId = "no_ads",
                    Price = "$1.00",
                    CurrencyCode = "USD",
                    Items = new List<string>(),
                    NewFlag = false
                },
                new PurchaseItem()
                {
                    Name = "Stone",
                    Description = "Stone",
                    ProductId = "stone_new",
                    Price = "$1.00",
                    CurrencyCode = "USD",
                    Items = new List<string>(){"stone_new"},
                    NewFlag = false
                },
                new PurchaseItem()
                {
                    Name = "Chocolate",
                    Description = "Chocolate",
                    ProductId = "chocolate",
                    Price = "$1.00",
                    CurrencyCode = "USD",
                    Items = new List<string>(){"chocolate"},
                    NewFlag = false
                }
            };
        }

        /// <summary>
        /// Ignores both arguments and reports success.
        /// </summary>
        public async Task<bool> PurchaseItem(string productId, string payload)
        {
            return true;
        }

        /// <summary>
        /// The method is not async, so the exception is thrown directly at the call rather than
        /// stored in a returned task.
        /// </summary>
        public Task<string> SendFeedback(string email, string feedback)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Like SendFeedback, this throws at the call itself rather than returning a faulted task.
        /// </summary>
        public Task<string> SendError(SendError error)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stores images 0 to 9 under keys made of the id plus a digit, as in FirebaseService.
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
        /// Stores one image per id under the id itself and saves once after the loop.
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
        /// These ids match two of the three fixed items above, so those two appear already bought
        /// and "no_ads" does not.
        /// </summary>
        public async Task<List<string>> RestorePurchasedItem()
        {
            return new List<string>()
            {
                "chocolate",
                "stone_new"
            };
        }
    }
}
