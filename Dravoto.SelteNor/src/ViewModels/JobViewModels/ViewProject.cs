/*
 * Wraps a project model as a named view model, adding nothing.
 */
using Dravoto.Models.JobModels;

namespace Dravoto.SelteNor.ViewModels.JobViewModels
{
    public class ViewProject : NamedEntityViewModel
    {
        public ViewProject(Project project) : base(project)
        {
        }
    }
}
