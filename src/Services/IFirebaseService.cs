/*
 * An asynchronous contract that App binds to FirebaseService as one shared instance. A purchase
 * reports success as a bool, the two send calls return a string, and the image downloads finish
 * without a result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FollowerMonitor.Models;

namespace FollowerMonitor.Services
{
    /// <summary>
    /// Store items, purchases, theme images, feedback and error reports.
    /// </summary>
    public interface IFirebaseService
    {
        Task<List<PurchaseItem>> GetPurchaseItemList();
        Task<List<string>> RestorePurchasedItem();
        Task<bool> PurchaseItem(string productId, string payload);
        Task DownloadNumberImage(string productId);
        Task DownloadPreviewImage(List<string> productIds);
        Task<string> SendFeedback(string email, string feedback);
        Task<string> SendError(SendError error);
    }
}
