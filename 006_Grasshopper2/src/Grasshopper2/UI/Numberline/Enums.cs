namespace Grasshopper2.UI.Numberline;

///<summary>Where labels are placed.</summary>
public enum LabelPlace {
  ///<summary>No placement.</summary>
  None,

  ///<summary>Above the line.</summary>
  Above,

  ///<summary>Below the line.</summary>
  Below,
}

///<summary>Kind of tick.</summary>
public enum TickShape {

  ///<summary>No placement.</summary>
  None,

  ///<summary>Vertical line directly over the Numberline.</summary>
  Crossing,

  ///<summary>Vertical line starting directly above the Numberline.</summary>
  Above,

  ///<summary>Vertical line starting directly below the Numberline.</summary>
  Below,

  ///<summary>Dots.</summary>
  Dots,
}
