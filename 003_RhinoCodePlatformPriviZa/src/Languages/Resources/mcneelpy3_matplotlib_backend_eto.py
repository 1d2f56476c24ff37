"""matplotlib backend of the host: figures are drawn by Agg and shown, as pictures, in Eto windows."""
import io

from matplotlib.backend_bases import FigureManagerBase, _Backend
from matplotlib.backends.backend_agg import FigureCanvasAgg


class FigureManagerEto(FigureManagerBase):
    def show(self):
        import clr
        clr.AddReference("Eto")
        from Eto.Drawing import Bitmap
        from Eto.Forms import Form, ImageView
        from System import Array, Byte

        data = io.BytesIO()
        self.canvas.figure.savefig(data, format="png")
        image = Bitmap(Array[Byte](data.getvalue()))
        form = Form()
        form.Title = self.get_window_title()
        form.Content = ImageView()
        form.Content.Image = image
        form.ClientSize = image.Size
        form.Show()


class FigureCanvasEto(FigureCanvasAgg):
    manager_class = FigureManagerEto


@_Backend.export
class _BackendEto(_Backend):
    FigureCanvas = FigureCanvasEto
    FigureManager = FigureManagerEto

    @staticmethod
    def mainloop():
        pass
