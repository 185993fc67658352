using System.Collections.Generic;
using System.Windows.Controls;

/// <summary>
/// What a snapshot (PageView), the history (PageHistory) and the words (Animator) ask of the
/// document that shows them; CloudWorkspace implements it.
/// </summary>
public interface IViewActions : IStateChecker {
	void ApplyOptions(CloudSize size, SvgPath shape, bool inverted, bool regenerate);
	void CancelPending();
	void RestoreSnapshot(PageView view);
	void ClearTiles();
	IEnumerable<Pair2<string, string>> GetAttributes();
	VisualKit.ArgbColor GetBackgroundColor();
	NumericSource<byte> GetBackgroundOpacity();
	Canvas GetCanvas();
	string GetCaption();
	CloudSize GetCloudSize();
	PageView GetPage();
	CloudWorkspace.Exporter GetExporter();
	int GetDpi();
	CloudWorkspace.WordGrid GetGrid();
	Panel GetItemCollection();
	LayoutMode GetLayoutMode();
	SvgPath GetCurrentShape();
	Galtevik.AngleType GetOrientation();
	Galtevik.AngleType GetAngleType();
	ColorPalette GetPalette();
	bool IsAlternateLayout();
	int GetPixelWidth();
	int GetPixelHeight();
	Animator GetTile();
	List<Animator[]> GetTileHistory();
	Animator[] GetTileSnapshot();
	Animator[] GetTiles();
	Animator[] GetTilesFiltered(Animator[] tiles, bool largestFirst);
	VisualKit.ArgbColor GetTint();
	double GetViewWidth();
	double GetViewHeight();
	void PrepareRestore();
	void Redraw();
	void ApplyAngle(Galtevik.AngleType type, bool asOrientation);
	void ResetAngleType(Galtevik.AngleType orientation);
	void CommitBackgroundColor(VisualKit.ArgbColor background);
	void SetFlags(bool modified, bool addToHistory);
	void SetPalette(ColorPalette palette);
	void SetPage(PageView view);
	void SetLayout(Animator[] tiles);
	void SetTile(Animator tile);
	bool Validate();
}
