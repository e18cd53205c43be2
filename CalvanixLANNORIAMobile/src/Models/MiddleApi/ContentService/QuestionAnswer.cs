/*
 * Metadata of a question-and-answer item, of which only the category is mapped.
 */
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class QuestionAnswer : ICategorizable
    {
        public string Category { get; set; }
    }
}
