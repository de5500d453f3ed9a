/*
 * A bindable project entry for selection lists. It holds number, name, a selected flag and a
 * linked CylinderGroup, and every setter goes through SetProperty so bound views see changes.
 */
using Galdevio.Mobile.GTO.Data.Models;

namespace Galdevio.Mobile.GTO.Models.Stock
{
    public class Project : BaseModel
    {

        private string projectNumber;
        private string projectName;
        private bool selected;
        private CylinderGroup cylinder;

        public string ProjectNumber { get => projectNumber; set => SetProperty(ref projectNumber, value); }
        public string ProjectName { get => projectName; set => SetProperty(ref projectName, value); }
        public bool Selected { get => selected; set => SetProperty(ref selected, value); }
        public CylinderGroup Cylinder { get => cylinder; set => SetProperty(ref cylinder, value); }
    }
}
