/*
 * Chooses the row template for key/value items from either ExtermalItemViewModel or
 * ExtermalJobItemViewModel. For both KVP types, Label selects LabelTemplate, Editor selects
 * EditorTemplate and any other control type selects EntryCellViewTemplate. Items of any other type
 * fall back to LabelTemplate, and so does any exception raised during selection. The three
 * template properties are assigned from outside and must be set before rows are rendered.
 */
using System;
using Galdevio.Mobile.GTO.ViewModels;
using Xamarin.Forms;

namespace Galdevio.Mobile.GTO.Helpers
{
    public class ExternalItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LabelTemplate { get; set; }

        public DataTemplate EntryCellViewTemplate { get; set; }

        public DataTemplate EditorTemplate { get; set; } 

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                if(item is ExtermalItemViewModel.KVP)
                {
                    var kvp = (ExtermalItemViewModel.KVP)item;

                    return kvp.Type == ExtermalItemViewModel.KVP.ControlType.Label ? LabelTemplate :
                                              (kvp.Type == ExtermalItemViewModel.KVP.ControlType.Editor) ? EditorTemplate :
                                              EntryCellViewTemplate;
                }
                if(item is ExtermalJobItemViewModel.KVP)
                {
                    var kvp = (ExtermalJobItemViewModel.KVP)item;

                    return kvp.Type == ExtermalJobItemViewModel.KVP.ControlType.Label ? LabelTemplate :
                                              (kvp.Type == ExtermalJobItemViewModel.KVP.ControlType.Editor) ? EditorTemplate :
                                              EntryCellViewTemplate;
                }
                return LabelTemplate;
            }
            catch
            {
                return LabelTemplate;
            }
        }
    }
}
