/*
 * Declares an internal aspect that exposes the selected index and gets or sets the selected
 * publisher and identity.
 */
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  internal interface IPublishersListAspect : IAspect
  {
    int SelectedIndex { get; }

    PublisherAspect GetSelectedPublisher();

    PublisherIdentity GetSelectedIdentity();

    void SelectPublisher(PublisherAspect publisher);

    void SelectIdentity(PublisherIdentity publisher);
  }
}
