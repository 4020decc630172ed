/*
 * Tests the Items page's Radzen data grid as an Admin: listing, adding, editing, deleting,
 * choosing recipe ports and uploading pictures. Open renders the page and by default expands every
 * row so that the detail rows exist. DataRow and Detail query their rows afresh on each call,
 * Button matches a button by its icon or label text, and Field finds the input under a label.
 * Click and Change run their lookup and event together on the renderer. Assertions check both the
 * markup and the grid's bound rows through Grid.
 */
using System.Globalization;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using Page = Leader.Components.Pages.Items;
using Row = Leader.Entity.Items;

namespace Leader.Tests.Items;

public class ItemsTests : PageContext
{
    /// <summary>
    /// Set by Open; every helper below reads it, so each test calls Open first.
    /// </summary>
    IRenderedComponent<Page> cut;
    RadzenDataGrid<Row> Grid => cut.FindComponent<RadzenDataGrid<Row>>().Instance;
    /// <summary>
    /// A new list on each read, in the grid's current data order.
    /// </summary>
    List<Row> Rows => Grid.Data.ToList();
    IElement Header => cut.Find(".rz-custom-header");
    /// <summary>
    /// Queried again on each call, so an index never returns an element from an earlier render.
    /// Detail(i) counts expanded rows only, so it lines up with DataRow(i) only when every row is
    /// expanded.
    /// </summary>
    IElement DataRow(int i) => cut.FindAll("tr.rz-data-row")[i];
    IElement Detail(int i) => cut.FindAll("tr.rz-expanded-row-content")[i];

    void Open(bool expand = true)
    {
        User.SignIn("Admin");
        cut = Render<Page>();
        // Expanding all rows makes Detail(i) refer to the same item as DataRow(i).
        if (expand) Click(() => Button(Header, "Expand All"));
    }

    /// <summary>
    /// Tries the text of the &lt;i&gt; icon first, then the .rz-button-text span, or the whole
    /// button text when there is no span. First throws when no button matches.
    /// </summary>
    static IElement Button(IElement scope, string iconOrText) => scope.QuerySelectorAll("button")
        .First(b => b.QuerySelector("i")?.TextContent.Trim() == iconOrText
            || (b.QuerySelector(".rz-button-text") ?? b).TextContent.Trim() == iconOrText);

    /// <summary>
    /// Returns the input or textarea in the first form field whose label text is the name; null if
    /// that field has neither.
    /// </summary>
    static IElement Field(IElement scope, string label) => scope.QuerySelectorAll(".rz-form-field")
        .First(f => f.QuerySelector("label")?.TextContent.Trim() == label).QuerySelector("input,textarea");

    // Found and fired in one go on the renderer, so that the page's timer cannot redraw in between.
    void Click(Func<IElement> find) => cut.InvokeAsync(() => find().ClickAsync(new MouseEventArgs())).Wait();
    void Click(int row, string icon) => Click(() => Button(DataRow(row), icon));
    /// <summary>
    /// ChangeEventArgs carries the value as a string, as a browser change event would.
    /// </summary>
    void Change(Func<IElement> find, string value) => cut.InvokeAsync(() => find().ChangeAsync(new ChangeEventArgs { Value = value })).Wait();

    [Fact]
    public void The_grid_lists_the_sample_items_with_ShowIndex_for_developers_only()
    {
        Open(false);
        // The sample data has two rows named Test2, and the ShowIndex column appears only for the
        // Developer role.
        Assert.Equal(["Test", "Test2", "Test2"], Rows.Select(r => r.Name));
        Assert.Equal(3, cut.FindAll("tr.rz-data-row").Count);
        Assert.DoesNotContain("ShowIndex", cut.Find("thead").TextContent);

        User.SignIn("Developer");
        // cut.Render draws the page again under the newly signed-in role.
        cut.Render();
        Assert.Contains("ShowIndex", cut.Find("thead").TextContent);
    }

    [Fact]
    public void Add_opens_a_new_row_for_editing_and_works_again_after_Save()
    {
        Open(false);
        Click(() => Button(Header, "Add"));
        // row_new is the page's field for the row that Add created.
        var added = cut.Instance.row_new;
        // The new row gets Id 4, one past the three sample rows, and opens both in edit mode and
        // expanded.
        Assert.Equal([1, 2, 3, 4], Rows.Select(r => r.Id));
        Assert.True(Grid.IsRowInEditMode(added) && Grid.IsRowExpanded(added));

        // The added row is the fourth data row; its check button saves it, after which a second
        // Add gives Id 5.
        Click(3, "check");
        Assert.False(Grid.IsRowInEditMode(added));
        Click(() => Button(Header, "Add"));
        Assert.Equal([1, 2, 3, 4, 5], Rows.Select(r => r.Id));
    }

    [Fact]
    public void Edit_then_Save_keeps_every_field_and_Cancel_ends_the_edit()
    {
        Open();
        var row = Rows[0];
        Click(0, "edit");
        // The name and price editors sit inline in the data row, while the other fields are in the
        // detail row below it.
        Change(() => DataRow(0).QuerySelector("input.rz-textbox"), "Milk tea");
        Change(() => DataRow(0).QuerySelector("input.rz-numeric-input"), "12.5");
        Change(() => Field(Detail(0).QuerySelectorAll("fieldset")[0], "SubTitle"), "Large");
        // The second fieldset holds the zh-TW texts; typing its Name creates the ItemName with
        // LCID 1028 that is checked further down.
        Change(() => Field(Detail(0).QuerySelectorAll("fieldset")[1], "Name"), "奶茶");   // zh-TW: no text yet
        Change(() => Field(Detail(0).QuerySelectorAll("fieldset")[1], "Description"), "香濃");
        // foreach gives each pass a new variable, so each lambda finds its own label.
        foreach (var (label, value) in new[] { ("Tax", "5"), ("Discount", "1"), ("FillMode", "2"), ("Ice", "30") })
            Change(() => Field(Detail(0), label), value);
        Click(() => Detail(0).QuerySelectorAll(".rz-switch")[0]);   // Shake on -> off
        Click(() => Detail(0).QuerySelectorAll(".rz-switch")[1]);   // SpecialShake off -> on
        cut.Render();                                                // as the page's timer does
        Click(0, "check");

        Assert.False(Grid.IsRowInEditMode(row));
        Assert.Equal(("Milk tea", 12.5m, 5m, 1m, 2, 30m, 0, 1),
            (row.Name, row.Price, row.Tax, row.Discount, row.FillMode, row.Ice, row.Shake, row.SpecialShake));
        // LCID 1033 is en-US, the language of the first fieldset, where SubTitle was typed.
        Assert.Equal("Large", row.ItemName.Find(n => n.LCID == 1033).SubTitle);
        var tw = row.ItemName.Find(n => n.LCID == 1028);
        Assert.Equal((1, "奶茶", "香濃"), (tw.ItemId, tw.Name, tw.Description));

        Click(1, "edit");
        // A missing disabled attribute means Tax is editable while the row is in edit mode; after
        // close the attribute is back.
        Assert.Null(Field(Detail(1), "Tax").GetAttribute("disabled"));
        Click(1, "close");
        Assert.False(Grid.IsRowInEditMode(Rows[1]));
        Assert.NotNull(Field(Detail(1), "Tax").GetAttribute("disabled"));
    }

    [Fact]
    public void Delete_asks_once_then_removes_the_row_and_Cancel_keeps_it()
    {
        Open(false);
        // Delete turns the row's buttons into a confirm pair, and close there cancels, so all
        // three rows remain.
        Click(1, "delete");
        Click(1, "close");
        Assert.Equal([1, 2, 3], Rows.Select(r => r.Id));
        // Button throws when no edit button is found, so this call is itself the check.
        Button(DataRow(1), "edit");   // the question is gone

        Click(1, "delete");
        // check confirms the delete of the row with Id 2, leaving Ids 1 and 3.
        Click(1, "check");
        Assert.Equal([1, 3], Rows.Select(r => r.Id));
        Assert.Equal(2, cut.FindAll("tr.rz-data-row").Count);
    }

    [Fact]
    public void The_fill_and_powder_popups_list_the_ports_and_add_or_remove_their_recipe_line()
    {
        Open();
        var row = Rows[2];
        Click(2, "edit");
        // Each tuple gives a section heading, the prefix of its port buttons, how many port
        // buttons its popup lists and the port the test picks.
        foreach (var (section, name, count, port) in new[] { ("Fill Port Recipe", "Fill_", 12, 5), ("Powder Port Recipe", "Powder_", 3, 1) })
        {
            // A local function, so each call reads the row's current recipe list.
            IEnumerable<Entity.Recipe> Lines() => name == "Fill_" ? row.Recipe_Fill : row.Recipe_Powder;
            // The add_circle button is in the element right after the heading div of the section.
            Click(() => Button(Detail(2).QuerySelectorAll("div.ms-1").First(d => d.TextContent.Trim() == section).NextElementSibling, "add_circle"));
            var ports = cut.FindAll(".rz-button-text").Select(b => b.TextContent.Trim()).Where(t => t.StartsWith(name));
            // Port buttons are numbered from 00 with two digits, for example Fill_00 to Fill_11
            // when the count is 12.
            Assert.Equal(Enumerable.Range(0, count).Select(i => name + i.ToString("00")), ports);

            // Port 5 gives "Fill_05" in the first pass.
            var text = name + port.ToString("00");
            Click(() => Port(text));
            // Picking a port adds one recipe line whose Id is the port number; the detail then
            // shows the lower-case prefix with the unpadded number, for example fill_5.
            Assert.Equal([port], Lines().Select(l => l.Id));
            Assert.Contains(name.ToLower() + port, Detail(2).TextContent);
            Assert.Equal("delete", Port(text).QuerySelector("i").TextContent);

            // Clicking a port that is already chosen (its icon now reads delete) removes its line
            // again.
            Click(() => Port(text));
            Assert.Empty(Lines());
        }
    }

    /// <summary>
    /// Compares the span text exactly, without trimming.
    /// </summary>
    IElement Port(string text) => cut.FindAll("button").First(b => b.QuerySelector(".rz-button-text")?.TextContent == text);

    /// <summary>
    /// A zero-filled file of the given byte count, which is the size the upload checks see.
    /// </summary>
    static InputFileContent Picture(string name, int size) => InputFileContent.CreateFromBinary(new byte[size], name);

    void Upload(params InputFileContent[] files)
    {
        // Files go to the first InputFile on the page and are saved only when Submit is pressed;
        // the extra Render shows the new list.
        cut.FindComponents<InputFile>()[0].UploadFiles(files);
        Click(() => Button(Detail(0), "Submit"));
        cut.Render();
    }

    /// <summary>
    /// The src of every picture button in the first detail row.
    /// </summary>
    IEnumerable<string> Listed => Detail(0).QuerySelectorAll("button.btn-outline-info img").Select(i => i.GetAttribute("src"));

    [Fact]
    public void Pictures_are_listed_uploaded_chosen_and_deleted()
    {
        var upload = Path.Combine(WebRoot, "images/items/Upload");
        Open();
        Click(0, "edit");
        // Before any upload, only the placeholder that PageContext writes is listed.
        Assert.Equal(["images/items/drink_default.png"], Listed);
        Click(() => Button(Detail(0), "Change"));
        Assert.Contains("show", Detail(0).QuerySelector("div.collapse").ClassName);

        // Exactly 512000 bytes is accepted; the next test shows that one byte more is skipped.
        Upload(Picture("cup.png", 512000));
        Assert.True(File.Exists(Path.Combine(upload, "cup.png")));
        Assert.Contains("images/items/Upload/cup.png", Listed);

        Click(() => Detail(0).QuerySelectorAll("button.btn-outline-info").First(b => b.InnerHtml.Contains("Upload/cup.png")));
        // Clicking a listed picture makes it the row's PictureFile.
        Assert.Equal("images/items/Upload/cup.png", Rows[0].PictureFile);

        Click(() => Detail(0).QuerySelector("button.btn-outline-danger"));
        // WaitForAssertion retries until the file is gone, since it may be removed only after the
        // click returns.
        cut.WaitForAssertion(() => Assert.False(File.Exists(Path.Combine(upload, "cup.png"))));
        cut.Render();
        Assert.DoesNotContain("images/items/Upload/cup.png", Listed);
    }

    [Fact]
    public void An_upload_too_large_or_of_another_type_is_skipped()
    {
        Open();
        Click(0, "edit");
        // The 512001-byte file and the .gif are skipped, and only ok.jpg is written to the folder.
        Upload(Picture("big.png", 512001), Picture("clip.gif", 10), Picture("ok.jpg", 10));
        var uploaded = Directory.GetFiles(Path.Combine(WebRoot, "images/items/Upload")).Select(Path.GetFileName);
        Assert.Equal(["ok.jpg"], uploaded);
    }

    [Fact]
    public void An_items_texts_become_the_Orders_pages_texts_in_its_language()
    {
        var items = Services.GetRequiredService<IViewLang>();
        // ApplyLocalization stores the ItemName's texts in the shared Languages under keys that
        // carry the item id.
        new Entity.ItemName { ItemId = 7, LCID = 1028, Name = "奶茶", SubTitle = "大杯", Description = "香濃" }.ApplyLocalization(items.Languages);

        var lang = Services.CreateScope().ServiceProvider.GetRequiredService<IViewLang>();   // another circuit's
        lang.Path = "/TeaShop/Orders";   // Orders.LangPath
        lang.SetCulture(CultureInfo.GetCultureInfo("zh-TW"));
        // The keys are ItemName, SubTitle and Description, each followed by "." and the ItemId,
        // here 7.
        Assert.Equal(["奶茶", "大杯", "香濃"], new[] { "ItemName.7", "SubTitle.7", "Description.7" }.Select(k => lang[k]));
        lang.SetCulture(CultureInfo.GetCultureInfo("en-US"));
        // No en-US text was stored, so the indexer returns its second argument.
        Assert.Equal("Milk tea", lang["ItemName.7", "Milk tea"]);
    }
}
