/*
 * Wraps one meal icon model for binding, copying its phone type name into its own observable
 * property and adding a selection flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MealIconInfoViewModel : ViewModelBase
    {
        [ObservableProperty]
        MealIconInfoModel info;
        [ObservableProperty]
        string phoneTypeName;
        [ObservableProperty]
        bool isSelected;

        public MealIconInfoViewModel(MealIconInfoModel model)
        {
            Info = model;
            // The name is copied once here, so assigning a new Info later does not update
            // PhoneTypeName.
            PhoneTypeName = model.phoneTypeName;
        }
    }
}
