/*
 * Backs an authorized Blazor page that lists drink items in a Radzen data grid. Users can add,
 * edit and delete items, edit each item's fill and powder recipe lists in popups, and manage item
 * image files under the web root. Grid rows live only in the in-memory rowsData list: OnLoadData
 * rebuilds it from sample data unless isRefreshData is set, and RefreshDataAsync(false) sets that
 * flag so edits survive a grid refresh. Each popup handler must run before FillEdit or PowderEdit,
 * because those edit the item the handler stored. Image upload takes two steps: the file-change
 * handler only stores the selection, and the string overload of UploadImages later copies the
 * files and clears it.
 */
using Leader.Entity;
using Leader.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Radzen;
using Radzen.Blazor;
using FileInfo = System.IO.FileInfo;

namespace Leader.Components.Pages;

/// <summary>
/// 範例，Radzen 表格和表單檢視
/// </summary>
[Authorize]
public partial class Items : ComponentBaseEx
{
    [Inject] private IViewLang lang { get; set; }
    [Inject] private TeaShopDB db { get; set; }
    [Inject] private MainService main { get; set; }
    [Inject] private IHttpContextAccessor httpContext { get; set; }
    [Inject] private System.RandomId id { get; set; }
    [Inject] private IWebHostEnvironment host { get; set; }
    public const string LangPath = "/TeaShop.SG/Items";
    public override double FPS { get; set; } = 2;   //1秒刷新次數
    #region 表格
    /// <summary>
    /// Grid reference that RefreshDataAsync, CreateNew and the edit handlers all call through.
    /// </summary>
    private RadzenDataGrid<Leader.Entity.Items> dataGrid;
    private List<Leader.Entity.Items> rowsData;
    private bool isRefreshData;
    /// <summary>
    /// Default rows per grid page, matching the first choice in pageSizeOptions.
    /// </summary>
    private int pageSize = 50;
    private IEnumerable<int> pageSizeOptions = [50, 100, 150];
    /// <summary>
    /// The added row that has not been saved yet, or null; CreateNew sets it and EditSave clears
    /// it.
    /// </summary>
    public Leader.Entity.Items row_new;
    /// <summary>
    /// Refreshes the grid, which runs OnLoadData. With reload true the sample rows are rebuilt and
    /// in-memory changes are lost; with false the flag makes OnLoadData keep rowsData as it is.
    /// </summary>
    private async Task RefreshDataAsync(bool reload = true)
    {
        isRefreshData = !reload;
        await dataGrid.RefreshDataAsync();
    }
    /// <summary>
    /// 載入資料.
    /// </summary>
    private async Task OnLoadData(LoadDataArgs e)
    {
        try
        {
            await Task.CompletedTask;

            // 畫面更新重新整理避免被中斷
            if (isRefreshData) return;

            // Replaces rowsData with the three sample items, discarding any rows added, edited or
            // deleted since the last load.
            CreateFakeData();

        }
        catch
        {
        }
        finally
        {
            // Runs even after the early return, so the flag covers a single load and the next
            // plain refresh rebuilds the data.
            isRefreshData = false;
        }
    }
    /// <summary>
    /// Builds three fixed sample items with localized names and with fill and powder entries whose
    /// weights come from the local values below; the third item has empty recipe lists.
    /// </summary>
    public void CreateFakeData()
    {
        int i_r = 100;
        int i_y = 77;
        int i_b = 10;
        int i_w = 200;
        int i_c = 20;
        int i_g = 27;
        rowsData = new List<Leader.Entity.Items>() {
                new Leader.Entity.Items() { Id = 1,ShowIndex=1,Name="Test",State=1,Price=10.5M,Tax=0,Discount=0,
                    PictureFile="images/items/drink_default.png",
                    ProductTime=null,UpdateTime=null,FinishTime=null,
                    Shake=1,SpecialShake=0,FillMode=0,Ice=0,TotalWeight=100,
                    ItemName=new List<ItemName>()
                    {
                        new ItemName() { ItemId=1 , Name="Boba", LCID=1033, SubTitle="Basic", Description="A sharp blade."} ,
                        new ItemName() { ItemId=1 , Name="阿拉伯文", LCID=31748, SubTitle="Basic", Description="A sharp blade."} ,
                        new ItemName() { ItemId=1 , Name="شاي حليب أسام", LCID=1, SubTitle="Basic", Description="A sharp blade."} ,
                    },
                    Recipe_Fill=new List<Recipe_Fill>()
                    {
                        new Recipe_Fill() { ItemId=1 , Id=0 , Weight=i_r },
                        new Recipe_Fill() { ItemId=1 , Id=1 , Weight=i_r },
                        new Recipe_Fill() { ItemId=1 , Id=2 , Weight=i_y },
                        new Recipe_Fill() { ItemId=1 , Id=3 , Weight=i_b },
                        new Recipe_Fill() { ItemId=1 , Id=4 , Weight=i_b },
                        new Recipe_Fill() { ItemId=1 , Id=5 , Weight=i_b },
                        new Recipe_Fill() { ItemId=1 , Id=6 , Weight=i_b },
                        new Recipe_Fill() { ItemId=1 , Id=7 , Weight=i_b },
                        new Recipe_Fill() { ItemId=1 , Id=8 , Weight=i_b },
                        new Recipe_Fill() { ItemId=1 , Id=9 , Weight=i_b },
                        new Recipe_Fill() { ItemId=1 , Id=10, Weight=i_b },
                        new Recipe_Fill() { ItemId=1 , Id=11, Weight=i_b },
                    } ,
                    Recipe_Powder=new List<Recipe_Powder>()
                    {
                        new Recipe_Powder() { ItemId=1 , Id=0 , Weight=i_w },
                        new Recipe_Powder() { ItemId=1 , Id=1 , Weight=i_c },
                        new Recipe_Powder() { ItemId=1 , Id=2 , Weight=i_b },
                    }
                } ,
                new Leader.Entity.Items() { Id = 2,ShowIndex=1,Name="Test2",State=1,Price=10.5M,Tax=0,Discount=0,
                    PictureFile="images/items/drink_default.png",
                    ProductTime=null,UpdateTime=null,FinishTime=null,
                    Shake=1,SpecialShake=0,FillMode=0,Ice=0,TotalWeight=100,
                    ItemName=new List<ItemName>()
                    {
                        new ItemName() { ItemId=1 , Name="Boba", LCID=1033, SubTitle="Basic", Description="A sharp blade."} ,
                        new ItemName() { ItemId=1 , Name="阿拉伯文", LCID=31748, SubTitle="Basic", Description="A sharp blade."} ,
                    },
                    Recipe_Fill=new List<Recipe_Fill>()
                    {
                        new Recipe_Fill() { ItemId=2 , Id=2 , Weight=i_g },
                        new Recipe_Fill() { ItemId=2 , Id=7 , Weight=i_y },
                    } ,
                    Recipe_Powder=new List<Recipe_Powder>()
                    {
                        new Recipe_Powder() { ItemId=2 , Id=2 , Weight=i_b },
                    }
                } ,
                new Leader.Entity.Items() { Id = 3,ShowIndex=1,Name="Test2",State=1,Price=10.5M,Tax=0,Discount=0,
                    PictureFile="images/items/drink_default.png",
                    ProductTime=null,UpdateTime=null,FinishTime=null,
                    Shake=1,SpecialShake=0,FillMode=0,Ice=0,TotalWeight=100,
                    ItemName=new List<ItemName>()
                    {
                        new ItemName() { ItemId=1 , Name="阿拉伯文", LCID=31748, SubTitle="Basic", Description="A sharp blade."} ,
                        new ItemName() { ItemId=1 , Name="شاي حليب أسام", LCID=1, SubTitle="", Description=""} ,
                    },
                    Recipe_Fill=new(),
                    Recipe_Powder=new()
                } ,
            };
    }
    public async Task CreateNew()
    {
        // Only one unsaved new row may exist at a time; EditSave clears row_new when it is saved.
        if (row_new != null) return;
        int id = 0;
        // The new Id is one more than the largest existing Id, e.g. rows with Ids 1, 2 and 3 give
        // 4; an empty list gives 0.
        if (rowsData.Count != 0) id = rowsData.MaxBy(r => r.Id).Id + 1;
        row_new = new Leader.Entity.Items
        {
            Id = id,
            ShowIndex = 1,
            Name = "Test",
            State = 0,
            Price = 0,
            Tax = 0,
            Discount = 0,
            PictureFile = "images/items/drink_default.png",
            ProductTime = null,
            UpdateTime = null,
            FinishTime = null,
            Shake = 1,
            SpecialShake = 0,
            FillMode = 0,
            Ice = 0,
            TotalWeight = 0,
            ItemName=new List<ItemName>(),
            Recipe_Fill=new List<Recipe_Fill>(),
            Recipe_Powder=new List<Recipe_Powder>(),
        };
        // The row has to be in rowsData and the grid refreshed without reload before it can be
        // expanded and put in edit mode; a reload would rebuild the sample list and drop it.
        rowsData.Add(row_new);
        await RefreshDataAsync(false);
        await dataGrid.ExpandRow(row_new);
        await dataGrid.EditRow(row_new);
    }
    #endregion
    
    #region Popup 充填 
    private RadzenPopup popup;
    private Leader.Entity.Items pop_row;

    /// <summary>
    /// Button per item Id, used as the anchor that the fill popup opens at.
    /// </summary>
    Dictionary<int, Radzen.Blazor.RadzenButton> pop_button = [];

    /// <summary>
    /// Remembers the clicked item for FillEdit, then opens or closes the popup at the button stored
    /// for that item's Id. With no button stored under the Id nothing is toggled, but the item is
    /// still remembered.
    /// </summary>
    private Task Pop_Row(Leader.Entity.Items context)
    {
        pop_row = context;

        if (pop_button.GetValue(context.Id) is not RadzenButton r) return Task.CompletedTask;
        return popup.ToggleAsync(r.Element);
    }
    private async Task Pop_Close()
    {
        await popup.CloseAsync();
    }
    /// <summary>
    /// 充填編輯
    /// </summary>
    private async Task FillEdit(int _Id,bool _delete=false)
    {
        // Works on the item last passed to Pop_Row. Delete removes every fill entry with this Id;
        // add appends one with weight 0 without checking for an entry with the same Id, so adding
        // twice gives two entries.
        if (_delete)
        {
            pop_row.Recipe_Fill.RemoveAll(r=>r.Id== _Id);
        }
        else {
            pop_row.Recipe_Fill.Add(new Recipe_Fill() { ItemId = pop_row.Id, Id = _Id, Weight = 0 });
        }
    }
    #endregion Popup 充填 
    #region Popup 粉料
    private RadzenPopup popup_Powder;
    private Leader.Entity.Items pop_row_Powder;

    Dictionary<int, Radzen.Blazor.RadzenButton> pop_button_Powder = [];

    /// <summary>
    /// Same as Pop_Row, but with its own popup, button table and remembered item, so the two popups
    /// share no state.
    /// </summary>
    private Task Pop_Row_Powder(Leader.Entity.Items context)
    {
        pop_row_Powder = context;

        if (pop_button_Powder.GetValue(context.Id) is not RadzenButton r) return Task.CompletedTask;
        return popup_Powder.ToggleAsync(r.Element);
    }
    private async Task Pop_Close_Powder()
    {
        await popup_Powder.CloseAsync();
    }
    /// <summary>
    /// 粉料編輯
    /// </summary>
    private async Task PowderEdit(int _Id, bool _delete = false)
    {
        // Works on the item last passed to Pop_Row_Powder; delete removes every powder entry with
        // this Id, add appends one with weight 0.
        if (_delete)
        {
            pop_row_Powder.Recipe_Powder.RemoveAll(r => r.Id == _Id);
        }
        else
        {
            pop_row_Powder.Recipe_Powder.Add(new Recipe_Powder() { ItemId = pop_row_Powder.Id, Id = _Id, Weight = 0 });
        }
    }
    #endregion Popup 粉料
    #region 照片
    private InputFileChangeEventArgs image_upload;
    public IEnumerable<string> GetImageFileUrl(IEnumerable<DirectoryInfo> _ImagePaths)
    {
        // Lazy: files are listed and converted only as the caller enumerates the result.
        foreach (var file in GetImageFiles(_ImagePaths))
        {
            // Turns a file path under the web root into a forward-slash URL, e.g.
            // wwwroot\images\items\a.png becomes images/items/a.png.
            string file_url=Path.GetRelativePath( host.WebRootPath, file.FullName).Replace( Path.DirectorySeparatorChar,'/');
            yield return file_url;
        }
    }
    /// <summary>
    /// Searches each directory and all its subdirectories and yields only files whose extension
    /// matches one of the four image types.
    /// </summary>
    private IEnumerable<FileInfo> GetImageFiles(IEnumerable<DirectoryInfo> Paths)
    {
        foreach (var item in Paths)
        {
            FileInfo[] files = item.GetFiles("*.*", SearchOption.AllDirectories);
            foreach (var x in files)
            {
                if (
                    x.Extension.IsEquals(".bmp", true) ||
                    x.Extension.IsEquals(".jpg", true) ||
                    x.Extension.IsEquals(".jpeg", true) ||
                    x.Extension.IsEquals(".png", true)
                )
                {
                    yield return x;
                }
            }
        }
    }
    /// <summary>
    /// Picks the first free target name: the upload's own name, then name-1, name-2 and so on, e.g.
    /// a.png, a-1.png, a-2.png. Only the file-name part of src.Name is used. The returned file is
    /// not created here; the loop ends only once a name with no existing file is found.
    /// </summary>
    public FileInfo CreateUpload(IBrowserFile src,string path)
    {
        string file_path;

        for (int count = 0; ; count++)
        {
            if (count == 0)
            {
                file_path = Path.Combine(path, Path.GetFileName(src.Name));
            }
            else
            {
                string name = Path.GetFileNameWithoutExtension(src.Name);
                string ext = Path.GetExtension(src.Name);
                file_path = Path.Combine(path, $"{name}-{count}{ext}");
            }
            FileInfo dst = new FileInfo(file_path);
            if (!dst.Exists)
            {
                return dst;
            }
        }
    }
    public string ImagesFullPath 
    {
        get
        {
            return Path.Combine(host.WebRootPath, ImagesPath);
        }
    }
    public string ImagesPath 
    {
        get
        {
            return "images/items";
        }
    }
    public string UploadFolder 
    {
        get
        {
            return "Upload";
        }
    }
    /// <summary>
    /// Yields the item image directory only if it exists, so callers get an empty sequence rather
    /// than an error when it is missing.
    /// </summary>
    private IEnumerable<DirectoryInfo> ImagePaths
    {
        get
        {
            var d_path = new DirectoryInfo(ImagesFullPath);

            if (d_path.Exists) yield return d_path;
        }
    }
    /// <summary>
    /// Copies the files stored by the event-handler overload into the upload folder under the given
    /// image path, then clears the stored selection so each selection is handled once.
    /// </summary>
    private async Task UploadImages(string _ImagesPath, string _UploadFolder)
    {
        if (image_upload != null)
        {
            string[] allowedExtensions = [".bmp", ".jpg", ".jpeg", ".png"];

            // 列詳細

            List<FileInfo> file_images = [.. GetImageFiles(ImagePaths)];

            // At most 10 files are taken; GetMultipleFiles throws if more were selected.
            foreach (var file in image_upload.GetMultipleFiles(10))
            {
                try
                {
                    string ext = Path.GetExtension(file.Name).ToLowerInvariant();

                    // 檔案類型
                    if (!allowedExtensions.Contains(ext)) continue;
                    // 檔案為空
                    if (file.Size == 0) continue;

                    // Target is the web root, then the image path, then the upload folder, e.g.
                    // images/items and Upload give images/items/Upload under the web root.
                    string t_path = Path.Combine(host.WebRootPath, _ImagesPath, _UploadFolder);

                    // 為空建立路徑
                    if (!Directory.Exists(t_path))
                    {
                        Directory.CreateDirectory(t_path);
                    }

                    // CreateUpload returns a name that is not taken, so an existing image is not
                    // written over.
                    var dst = CreateUpload(file, t_path);

                    // The read stream allows at most 512000 bytes; a larger file makes reading
                    // throw, and the catch moves on to the next file.
                    using (var inStream = file.OpenReadStream(512000))
                    using (var outStream = dst.OpenWrite())
                    {
                        await inStream.CopyToAsync(outStream);
                    }

                    // Set after the using blocks have closed both streams, so the copy's writes do
                    // not replace it; the saved file keeps the browser's last-modified time.
                    dst.LastWriteTime = file.LastModified.DateTime;

                }
                catch
                {

                }
            }
            image_upload = null;
        }        
    }
    /// <summary>
    /// Collapse panels keyed by item Id; EditSave and EditCancel hide the one for the edited row.
    /// </summary>
    Dictionary<int, BlazorBootstrap.Collapse> image_collapse = [];
    /// <summary>
    /// Only stores the selection; nothing is copied until the other UploadImages overload runs.
    /// </summary>
    private Task UploadImages(InputFileChangeEventArgs e)
    {
        image_upload = e;
        return Task.CompletedTask;
    }
    private void DeleteImages(string file_url)
    {
        // Expects a path relative to the web root, such as the URLs from GetImageFileUrl; a file
        // that is already gone is ignored.
        string t_path = Path.Combine(host.WebRootPath, file_url);

        if (File.Exists(t_path))
        {
            File.Delete(t_path);
        }
    }
    Leader.Entity.Items rowToDelete;
    /// <summary>
    /// Two-step delete: a call without confirm, or for a row other than the marked one, only marks
    /// the row; a confirmed call on the marked row removes it from rowsData.
    /// </summary>
    async Task DeleteRow(Leader.Entity.Items row, bool confirm)
    {
        if (confirm && rowToDelete == row)
        {
            rowsData.Remove(row);

            // false: a full reload would bring back the sample rows, the deleted one among them.
            await RefreshDataAsync(false);
        }
        else
        {
            rowToDelete = row;
        }

        await Task.CompletedTask;
    }
    async Task CancelDeleteRow()
    {
        // Clears the mark, so a confirmed call deletes nothing until a row is marked again.
        rowToDelete = null;

        await Task.Yield();
    }
    #endregion
    async Task EditShow(Leader.Entity.Items row)
    {
        await dataGrid.EditRow(row);
    }
    async Task EditSave(Leader.Entity.Items row)
    {
        // 編輯保存時自動關閉
        if (image_collapse.ContainsKey(row.Id)) image_collapse?[row.Id]?.HideAsync();

        // Commits the grid edit, then frees row_new so CreateNew can add another row, and
        // refreshes without reload so the saved values stay.
        await dataGrid.UpdateRow(row);
        if (row == row_new) row_new = null;
        await RefreshDataAsync(false);
    }
    async Task EditCancel(Leader.Entity.Items row)
    {
        // 編輯保存時自動關閉
        if (image_collapse.ContainsKey(row.Id)) image_collapse?[row.Id]?.HideAsync();
        // Ends edit mode without UpdateRow and without a refresh, leaving rowsData and row_new as
        // they are.
        dataGrid.CancelEditRow(row);
    }
}
