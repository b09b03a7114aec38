/*
 * List items for browsing photos, albums and users. Each item wraps one object and hands its
 * thumbnail URL and the cache to the URLListItem base, whose image, margin, selection state and
 * host drive painting. The photo item keeps the inherited painting. The album item paints a framed
 * tile with a centered caption under a letterboxed thumbnail. The user item paints a row with a
 * square picture and the bold name beside it.
 */
using System.Drawing;
using Obvivia.ConnectorCommon;

namespace Obvivia.FacebookCommunity
{
    class FacebookPhotoItem : URLListItem
    {
        private FacebookPhoto photo;

        public FacebookPhotoItem(FacebookPhoto Target, InternetCache Cache)
            : base(Target.Thumbnail.URL, Cache)
        {
            photo = Target;
        }

        public FacebookPhoto Photo { get { return photo; } }
    }

    class FacebookAlbumItem : URLListItem
    {
        private FacebookAlbum album;

        public FacebookAlbumItem(FacebookAlbum Target, InternetCache Cache)
            : base(Target.Thumbnail.URL, Cache)
        {
            album = Target;
        }

        public FacebookAlbum Album { get { return album; } }

        /// <summary>
        /// Skips painting while objHost is null and records the full bounds in LastDraw. It then
        /// fills, draws the caption, places the image and draws the outline, so the frame is
        /// painted over the image edge.
        /// </summary>
        public override void PaintItem(Graphics g, Font f, Rectangle Bounds)
        {
            if (objHost == null)
                return;

            LastDraw = Bounds;

            Pen pen;
            Brush brush;
            if (Selected)
            {
                pen = Pens.Gray;
                brush = Brushes.LightGray;
            }
            else
            {
                pen = Pens.LightGray;
                brush = Brushes.White;
            }

            g.FillRectangle(brush, Bounds);

            int border = 2;

            // Caption
            Size szCaption = Size.Ceiling(g.MeasureString("W", f));
            Rectangle rcCaption = new Rectangle(Bounds.Left + 4,
                Bounds.Bottom - border - szCaption.Height,
                Bounds.Width - border * 2, szCaption.Height);
            StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
            sf.Trimming = StringTrimming.EllipsisCharacter;
            sf.Alignment = StringAlignment.Center;
            g.DrawString(album.Name, f, Brushes.DimGray, rcCaption, sf);
            sf.Dispose();

            // The image area is the bounds minus the caption strip, shrunk by nMargin on every
            // side.
            Rectangle rcPhoto = Bounds;
            rcPhoto.Height -= szCaption.Height + border;
            rcPhoto.Inflate(-nMargin, -nMargin);

            if (objImage != null)
            {
                // Fits the image inside rcPhoto, keeping its aspect ratio, and centers the
                // leftover space. Example: a 100x80 area and a 200x100 image give aspects 2.0 >
                // 1.25, so the height becomes 100/2 = 50 and Y moves down by (80-50)/2 = 15.
                float fImageAspect = (float)objImage.Width / (float)objImage.Height;
                float fRectAspect = (float)rcPhoto.Width / (float)rcPhoto.Height;

                if (fImageAspect > fRectAspect)
                {
                    int newheight = (int)(rcPhoto.Width / fImageAspect);
                    rcPhoto.Y += (rcPhoto.Height - newheight) / 2;
                    rcPhoto.Height = newheight;
                }
                else
                {
                    int newwidth = (int)(rcPhoto.Height * fImageAspect);
                    rcPhoto.X += (rcPhoto.Width - newwidth) / 2;
                    rcPhoto.Width = newwidth;
                }

                g.DrawImage(objImage, rcPhoto);
            }

            // GDI+ outlines cover width+1 by height+1 pixels, so shrinking by one keeps the frame
            // inside the item's bounds.
            Bounds.Width -= 1;
            Bounds.Height -= 1;
            g.DrawRectangle(pen, Bounds);
        }
    }

    class FacebookUserItem : URLListItem
    {
        private FacebookUser user;

        public FacebookUserItem(FacebookUser Target, InternetCache Cache)
            : base(Target.Thumbnail.URL, Cache)
        {
            user = Target;
        }

        public FacebookUser User { get { return user; } }

        /// <summary>
        /// Paints a row: an optional rounded selection background, a square picture at the left
        /// whose side is the row height minus both margins, and the user's name 8 pixels to its
        /// right.
        /// </summary>
        public override void PaintItem(Graphics g, Font f, Rectangle Bounds)
        {
            if (objHost == null)
                return;

            LastDraw = Bounds;

            if (this.Selected)
                DrawRoundedSelection(g, Bounds, 5, Color.WhiteSmoke, Color.Gainsboro, 0.3f);

            int size = Bounds.Height - nMargin * 2;
            Rectangle rcPic = new Rectangle(Bounds.Left + nMargin,
                Bounds.Top + nMargin, size, size);
            int left = rcPic.Right + 8;

            if (objImage != null)
            {
                // Fits the picture into the square with integer math, centering along the shorter
                // side. Example: a 40x40 square and a 60x30 image give a height of 40*30/60 = 20,
                // shifted down by 10.
                if (objImage.Width > objImage.Height)
                {
                    int newheight = rcPic.Width * objImage.Height / objImage.Width;
                    rcPic.Y += (rcPic.Height - newheight) / 2;
                    rcPic.Height = newheight;
                }
                else
                {
                    int newwidth = rcPic.Height * objImage.Width / objImage.Height;
                    rcPic.X += (rcPic.Width - newwidth) / 2;
                    rcPic.Width = newwidth;
                }

                g.DrawImage(objImage, rcPic);
            }

            StringFormat sf = new StringFormat(StringFormatFlags.NoWrap);
            sf.Trimming = StringTrimming.EllipsisCharacter;
            // The name's line ends two pixels below the row's midpoint, so the text sits in the
            // upper half. An empty name leaves only the picture.
            int middle = Bounds.Top + Bounds.Height / 2;

            if (!string.IsNullOrEmpty(user.Name))
            {
                // A bold font one point larger than the list font, disposed right after drawing.
                using (Font fMediumBold = new Font(f.Name, f.SizeInPoints + 1, FontStyle.Bold))
                {
                    Size szLine = Size.Ceiling(g.MeasureString("W", fMediumBold));
                    Rectangle rcLine = new Rectangle(left, middle - szLine.Height + 2, Bounds.Right - left, szLine.Height);
                    g.DrawString(user.Name, fMediumBold, Brushes.SteelBlue, rcLine, sf);
                }
            }
            sf.Dispose();
        }
    }
}
