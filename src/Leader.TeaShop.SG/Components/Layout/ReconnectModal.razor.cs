/*
 * Renders a module script tag and then a static dialog whose paragraphs and buttons carry class
 * names for five connection states (first attempt, repeated attempt, failed, paused, resume
 * failed), plus ids for the seconds counter and the retry and resume buttons. The class keeps no
 * state and writes the same output on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Leader.Components.Layout;

public partial class ReconnectModal : ComponentBase
{
    /// <summary>
    /// This bare attribute goes on the script tag and is also repeated by hand on every element in
    /// DialogMarkup, so changing it means editing every copy in the markup string, or the copies
    /// stop matching.
    /// </summary>
    const string ScopeAttribute = "b-qw810z8oil";

    const string DialogMarkup =
        "<dialog id=\"components-reconnect-modal\" data-nosnippet b-qw810z8oil>" +
        "<div class=\"components-reconnect-container\" b-qw810z8oil>" +
        "<div class=\"components-rejoining-animation\" aria-hidden=\"true\" b-qw810z8oil><div b-qw810z8oil></div>\r\n            <div b-qw810z8oil></div></div>\r\n" +
        "        <p class=\"components-reconnect-first-attempt-visible\" b-qw810z8oil>\r\n            Rejoining the server...\r\n        </p>\r\n" +
        "        <p class=\"components-reconnect-repeated-attempt-visible\" b-qw810z8oil>\r\n            Rejoin failed... trying again in <span id=\"components-seconds-to-next-attempt\" b-qw810z8oil></span> seconds.\r\n        </p>\r\n" +
        "        <p class=\"components-reconnect-failed-visible\" b-qw810z8oil>\r\n            Failed to rejoin.<br b-qw810z8oil>Please retry or reload the page.\r\n        </p>\r\n" +
        "        <button id=\"components-reconnect-button\" class=\"components-reconnect-failed-visible\" b-qw810z8oil>\r\n            Retry\r\n        </button>\r\n" +
        "        <p class=\"components-pause-visible\" b-qw810z8oil>\r\n            The session has been paused by the server.\r\n        </p>\r\n" +
        "        <button id=\"components-resume-button\" class=\"components-pause-visible\" b-qw810z8oil>\r\n            Resume\r\n        </button>\r\n" +
        "        <p class=\"components-resume-failed-visible\" b-qw810z8oil>\r\n            Failed to resume the session.<br b-qw810z8oil>Please reload the page.\r\n        </p>" +
        "</div></dialog>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "script");
        builder.AddAttribute(1, "type", "module");
        // Assets resolves the logical path through the app's asset mapping instead of using it as
        // a literal URL, so the key must match the script's project path exactly.
        builder.AddAttribute(2, "src", Assets["Components/Layout/ReconnectModal.razor.js"]);
        builder.AddAttribute(3, ScopeAttribute);
        builder.CloseElement();
        // The sequence numbers 0 to 5 are literals because the renderer diffs frames by them; they
        // must stay fixed between renders and rise within the method.
        builder.AddMarkupContent(4, "\r\n\r\n");
        builder.AddMarkupContent(5, DialogMarkup);
    }
}
