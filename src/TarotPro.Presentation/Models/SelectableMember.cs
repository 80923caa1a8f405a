/*
 * Wraps a customer list entry so a list can tick it. Toggling IsSelected raises change
 * notifications, and the display texts are read from the wrapped customer on each access.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TarotPro.Presentation.Models;

public sealed partial class SelectableMember(CustomerListItem customer) : ObservableObject
{
    public CustomerListItem Customer { get; } = customer;

    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    public string DisplayName => Customer.DisplayName;
    /// <summary>
    /// Date as year/month/day, then a middle-dot separator, then the gender label.
    /// </summary>
    public string BirthLabel => $"{Customer.BirthDate:yyyy/MM/dd}・{Customer.GenderLabel}";
}
