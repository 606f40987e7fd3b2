/*
 * Builds the detail panel for one entity. The constructor fills parameter rows from the entity's
 * visual properties, skipping the photo property. It also reads the photo and long description
 * properties into an image URI and an HTML string. Each row records whether its property is
 * recognised by the material mapping when the entity is used as a layer, and by the type mapping
 * otherwise. All values are computed once in the constructor, and the properties only read the
 * stored results.
 */
using System;
using System.Linq;
using System.Windows.Input;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

using sydeTro.RevitPlugin.MVVM;
using sydeTro.RevitPlugin.Model.Entities;
using sydeTro.RevitPlugin.ViewModel.Attachments;

namespace sydeTro.RevitPlugin.ViewModel
{
  internal class EntityDetailViewModel : ViewModelBase
  {

    public EntityDetailViewModel(Entity entity)
     : base("sydeTro")
    {
      this.entity = entity;
      this.visualModel = new EntityVisualViewmodel(entity);

      // With no entity, the description becomes an error page, and the parameters, image and
      // selected index keep their defaults.
      if (entity == null)
      {
        description = "<HTML><BODY>Invalid Entry, unable to resolve ID</BODY></HTML>";
        return;
      }

      // The mapping check receives the raw property whose key matches the row key, or null when
      // properties is null or no key matches.
      this.entity.VisualProperties.Where(X => !IsHiddenParameter(X.Item1)).ToList().ForEach(X => parameters.Add(new EntityParameterDetailViewModel { 
        Key = X.Item1,
        Name = entity.GetExportName(X.Item1), 
        Value = entity.GetFormatedValue(X.Item1),
        IsAutoMapped = (entity.IsUsedAsLayer ? 
        MaterialParameterMapping.IsKnownMaterialProperty(entity.Odthx.properties?.FirstOrDefault(Z => Z.key == X.Item1)) : 
        ParameterMapping.IsKnowTypeProperty(entity.Odthx.properties?.FirstOrDefault(Z => Z.key == X.Item1)))
      }));

      if (entity[PROPERTY_IMAGE]!=null)
        this.imageUri = new Uri((string)entity[PROPERTY_IMAGE]);

      if (entity[PROPERTY_DESCRIPTION] != null)
      {
        // Declaring UTF-8 lets accented characters in the description decode correctly.
        description = $"<HTML><head><meta charset=\"UTF-8\"></head><BODY>{entity[PROPERTY_DESCRIPTION]?.ToString()}</BODY></HTML>";
      }
      else
        description = $"<HTML></HTML>";


      // Selectable visuals start on index 1 instead of the default 0.
      if (visualModel.IsSelectable)
        SelectedIndex = 1;
    }

    /// <summary>
    /// The comparison ignores case, so "URLPHOTO" is hidden as well.
    /// </summary>
    private bool IsHiddenParameter(string x)
    {
      if (string.Equals(x, PROPERTY_IMAGE, StringComparison.OrdinalIgnoreCase))
        return true;

      return false;
    }

    private const string PROPERTY_IMAGE = "urlPhoto";
    private const string PROPERTY_DESCRIPTION = "longEntityDescription";
    private Entity entity;

    private static System.Text.RegularExpressions.Regex rxParseDescriptionContent = new System.Text.RegularExpressions.Regex(@".*?<!\[CDATA\[(?<content>.*?)\]\]>.*?");

    private ObservableCollection<EntityParameterDetailViewModel> parameters = new ObservableCollection<EntityParameterDetailViewModel>();
    private Uri imageUri;
    private string description;
    private EntityVisualViewmodel visualModel;

    private int selectedIndex = 0;
    public int SelectedIndex { get { return selectedIndex; } set { if (selectedIndex == value) return; this.OnPropertyChanging(() => this.SelectedIndex); selectedIndex = value; this.OnPropertyChanged(() => this.SelectedIndex); }}

    public Entity Entity { get { return entity; } }
    public EntityVisualViewmodel VisualModel => visualModel;

    private ReadOnlyObservableCollection<EntityParameterDetailViewModel> ro_parameters = null;
    public ReadOnlyObservableCollection<EntityParameterDetailViewModel> Parameters
    {
      get
      {
        // The list is wrapped once and cached, so every binding sees the same read-only view of
        // the rows filled in the constructor.
        return ro_parameters ?? (ro_parameters = new ReadOnlyObservableCollection<EntityParameterDetailViewModel>(parameters));
      }
    }

    public Uri ImageUri { get { return imageUri; } }
    public bool HasImage { get { return this.imageUri != null; } }
    public string Description { get { return description; } }

  }

  internal class EntityParameterDetailViewModel : sydeTro.RevitPlugin.MVVM.Observable
  {
    public string Key { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
    public bool IsAutoMapped { get; set; }
  }
}
