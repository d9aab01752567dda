/*
 * Asynchronous login contract whose task result reports success as a boolean.
 */
using System.Threading.Tasks;

namespace SolreVia.Services.IServices
{
    public interface IIMLoginService 
    {
        Task<bool> Login(); 
    }
}
