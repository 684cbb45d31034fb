using Misadex.Web.IpAccess.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Misadex.Web.IpAccess;

/// <summary>
/// The DB-IP credit line — the database's attribution, with a link that opens in a new tab.
/// </summary>
public partial class DbIpCredit : ComponentBase
{
    /// <summary>
    /// Supplies the localized credit wording; it is set by injection before rendering.
    /// </summary>
    [Inject] private IStringLocalizer<IpAccessScreenText> Text { get; set; } = null!;
}
