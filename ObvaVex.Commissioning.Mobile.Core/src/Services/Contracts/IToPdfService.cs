/*
 * Renders HTML to a PDF at a path, with page size and margins.
 */
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IToPdfService
    {
        /// <summary>
        /// It returns a string once rendering completes.
        /// </summary>
        Task<string> ToPdfAsync(string html, string path, PageSize pageSize, PageMargin margin);
    }
}
