using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Media.Imaging;
using EVLAREL.ZenneVel.Services.Modification.Models;
using EVLAREL.ZenneVel.UI.Views.Mods.Partials.ModificationsPage;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Common.Helpers;
using EVLAREL.ZenneVel.ViewModels;

namespace EVLAREL.ZenneVel.UI.Views.Mods.Partials.Modification;

public partial class ModificationViewModel : ViewModelBase
{
	/// <summary>
	/// Image paths from installed entries are resolved against the mods folder taken from these
	/// paths.
	/// </summary>
	private readonly ApplicationPaths _paths = new ApplicationPaths();
	/// <summary>
	/// Null whenever no download is running; BeginCancelableDownload replaces it and
	/// CompleteCancelableDownload disposes it.
	/// </summary>
	private CancellationTokenSource? _downloadCancellationTokenSource;

    /// <summary>
    /// Parameterless constructor.
    /// </summary>
    public ModificationViewModel() { }

	/// <summary>
	/// Both manifest constructors set every required member, so callers may skip object
	/// initializers.
	/// </summary>
	[SetsRequiredMembers]
	public ModificationViewModel(InstalledModEntry installedModEntry)
	{
		Id = installedModEntry.Manifest.Id;
		Title = installedModEntry.Manifest.Title;
		CanBeEnabled = installedModEntry.Manifest.CanBeEnabled;
		ShortDescription = installedModEntry.Manifest.Description.Short;
		LongDescription = installedModEntry.Manifest.Description.Long;
		Author = "Автор: " + installedModEntry.Manifest.Author;

		// Read the image from the disk.
		if (installedModEntry.ImagePath is not null)
		{
			// ImagePath is relative; combining it with the mods folder gives the file to load.
			var fullPath = Path.Combine(_paths.GetModsFolderPath(), installedModEntry.ImagePath);
			// A missing or unreadable image leaves Image null so the card still shows without a
			// picture.
			try
			{
				if (File.Exists(fullPath))
				{
					Image = new Bitmap(fullPath);
				}
			}
			catch (Exception)
			{
			}
		}
		// Only the manifest is carried over, so installed entries have no image bytes in Model.
		Model = new ModificationInformation()
		{
			Manifest = installedModEntry.Manifest
		};
	}
	
	[SetsRequiredMembers]
	public ModificationViewModel(ModificationInformation modificationInfo)
	{
		Id = modificationInfo.Manifest.Id;
		Title = modificationInfo.Manifest.Title;
		CanBeEnabled = modificationInfo.Manifest.CanBeEnabled;
		ShortDescription = modificationInfo.Manifest.Description.Short;
		LongDescription = modificationInfo.Manifest.Description.Long;
		Author = "Автор: " + modificationInfo.Manifest.Author;

		// Convert from bytes.
		if (modificationInfo.ImageBytes is not null)
		{
			Image = ImageHelper.ByteArrayToBitmap(modificationInfo.ImageBytes);
		}
		Model = modificationInfo;
	}

	[SetsRequiredMembers]
	public ModificationViewModel(ModificationsPageViewModel parent, ModificationInformation modificationInfo) : this(modificationInfo)
	{
		Parent = parent;
	}

	[SetsRequiredMembers]
	public ModificationViewModel(ModificationsPageViewModel parent, InstalledModEntry installedModEntry) : this(installedModEntry)
	{
		// Only cards built from an installed entry are marked installed and take its enabled
		// state, before Parent is set, so building the card does not save that state again.
		IsInstalled = true;
		IsEnabled = installedModEntry.IsEnabled;
		Parent = parent;
	}

	public ModificationsPageViewModel? Parent { get; set; }

	public ModificationInformation? Model { get; set; }

	public required string Id { get; set; }
    public required string Title { get; set; }
    public bool CanBeEnabled { get; set; }

    [ObservableProperty]
    private bool isEnabled;

    [ObservableProperty] 
    private bool isExpanded;

    [ObservableProperty]
    private bool isInstalled = false;

	[ObservableProperty]
	private bool hasUpdate = false;

    /// <summary>
    /// Gets or sets whether this mod card is currently processing an operation.
    /// </summary>
	[NotifyPropertyChangedFor(nameof(CanModify))]
	[ObservableProperty] 
	private bool isProcessing = false;
	
	/// <summary>
	/// Returns true when the mod card is available for interaction,
	/// i.e., not currently processing and the game is not running.
	/// </summary>
	public bool CanModify => !IsProcessing && Parent is not { IsGameRunning: true };
	
	/// <summary>
	/// Notifies the binding engine that <see cref="CanModify"/> has changed.
	/// </summary>
	public void NotifyCanModifyChanged()
	{
		// Called when the parent's game-running state changes, since CanModify reads it from the
		// parent.
		OnPropertyChanged(nameof(CanModify));
	}
	
	/// <summary>
	/// Gets or sets whether the download progress indicator should be shown on the mod card.
	/// </summary>
	[ObservableProperty] 
	private bool isDownloadProgressVisible = false;

	/// <summary>
	/// Download progress percentage in the range 0–100, suitable for driving a progress indicator.
	/// </summary>
	[ObservableProperty]
	private double downloadProgress = 0;

	[ObservableProperty]
	private bool canCancelDownload = false;

	public string DownloadProgressText
	{
		get
		{
			// Rounds and clamps, so 57.6 shows as "58%" and 104 shows as "100%".
			var progress = Math.Clamp(Math.Round(DownloadProgress), 0, 100);
			return $"{progress:0}%";
		}
	}

	partial void OnDownloadProgressChanged(double value)
	{
		// DownloadProgressText has no backing field, so it is refreshed by hand on each progress
		// change.
		OnPropertyChanged(nameof(DownloadProgressText));
	}
	
    public required string ShortDescription { get; set; }

    public string? LongDescription { get; set; }

    public required string Author { get; set; }

    [ObservableProperty]
    private Bitmap? image;
    
    public CancellationToken BeginCancelableDownload()
	{
		// Any earlier source is disposed first, so only one token is live per card.
		CompleteCancelableDownload();
		_downloadCancellationTokenSource = new CancellationTokenSource();
		CanCancelDownload = true;
		return _downloadCancellationTokenSource.Token;
	}

	public void CancelDownload()
	{
		if (_downloadCancellationTokenSource == null)
		{
			return;
		}

		// The source stays alive after Cancel; CompleteCancelableDownload must still run to
		// dispose it.
		CanCancelDownload = false;
		_downloadCancellationTokenSource.Cancel();
	}

	public void CompleteCancelableDownload()
	{
		CanCancelDownload = false;
		_downloadCancellationTokenSource?.Dispose();
		_downloadCancellationTokenSource = null;
	}

	/// <summary>
	/// Partial method called when IsEnabled property changes.
	/// Enables or disables the modification through the parent page.
	/// </summary>
	async partial void OnIsEnabledChanged(bool value)
	{
		// Switch the modification state.
		if (IsProcessing || Parent == null) 
			return;
		await Parent.OnSwitchModificationState(Id, value);
	}
}
