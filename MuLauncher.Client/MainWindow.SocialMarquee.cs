/*
 * Builds the social-media buttons, opens their links and the news links in the default browser,
 * and scrolls the news marquee across its strip. AddSocialButton finds the StackPanel inside the
 * first Border of SocialMediaPanel and passes it to AddSocialButtonToPanel, which builds a styled
 * button and keeps the URL in its Tag. SocialButton_Click and BtnNewsItem_Click both pass that Tag
 * through NormalizeExternalUrl, so only http or https addresses are handed to the shell.
 * SetupMarquee reads _newsConfig, resets the text position and starts a single shared
 * DispatcherTimer whose ticks move _marqueeX left. It also declares small property-bag types for
 * ranking rows, a timestamped cache entry and news rows.
 */
using MuLauncher.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;

namespace MuLauncher.Client
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Computed once, when the class is initialized, from the running assembly's version, which
        /// goes through FormatVersion and gets a "v" prefix.
        /// </summary>
        private static readonly string LauncherVersion = $"v{FormatVersion(typeof(MainWindow).Assembly.GetName().Version)}";

        /// <summary>
        /// The margin follows the panel's orientation, so spacing falls between neighbours along
        /// the stacking direction: left and right in a horizontal panel, top and bottom in a
        /// vertical one.
        /// </summary>
        private void AddSocialButtonToPanel(StackPanel panel, string platform, string url)
        {
            var newBtn = new Button
            {
                Tag = url,
                Width = 50,
                Height = 50,
                Margin = panel.Orientation == Orientation.Horizontal ? 
                         new Thickness(5, 0, 5, 0) : 
                         new Thickness(0, 5, 0, 5),
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                Style = null,
                Padding = new Thickness(0)
            };

            var mainBorder = new Border
            {
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                Width = 50,
                Height = 50
            };

            // Unrecognized platforms keep white glow and hover colours and look for an image named
            // exactly as the platform string was passed in.
            Color glowColor = Colors.White;
            Color hoverBgColor = Colors.White;
            string imageName = platform;

            // Matching ignores case, so "YouTube" and "youtube" take the same branch, and
            // "twitter" and "x" share one branch and one image.
            switch (platform.ToLower())
            {
                case "facebook":
                    glowColor = Color.FromRgb(24, 119, 242);
                    hoverBgColor = Color.FromRgb(24, 119, 242);
                    imageName = "facebook";
                    break;
                case "whatsapp":
                    glowColor = Color.FromRgb(37, 211, 102);
                    hoverBgColor = Color.FromRgb(37, 211, 102);
                    imageName = "whatsapp";
                    break;
                case "discord":
                    glowColor = Color.FromRgb(88, 101, 242);
                    hoverBgColor = Color.FromRgb(88, 101, 242);
                    imageName = "Discord";
                    break;
                case "twitter":
                case "x":
                    glowColor = Colors.White;
                    hoverBgColor = Color.FromRgb(0, 0, 0);
                    imageName = "x";
                    break;
                case "instagram":
                    glowColor = Color.FromRgb(225, 48, 108);
                    hoverBgColor = Color.FromRgb(225, 48, 108);
                    imageName = "instagram";
                    break;
                case "youtube":
                    glowColor = Color.FromRgb(255, 0, 0);
                    hoverBgColor = Color.FromRgb(255, 0, 0);
                    imageName = "youtube";
                    break;
                case "tiktok":
                    glowColor = Color.FromRgb(0, 242, 234);
                    hoverBgColor = Color.FromRgb(0, 0, 0);
                    imageName = "tiktok";
                    break;
            }

            var img = new Image
            {
                Stretch = Stretch.Uniform,
                Width = 28,
                Height = 28,
                Margin = new Thickness(8)
            };

            // Pack URI of an image resource compiled into the application assembly; a missing
            // resource makes the BitmapImage constructor throw, and that throw is what drives the
            // fallbacks below.
            string imgUri = $"pack://application:,,,/Resources/Images/{imageName}.png";
            bool imageLoaded = false;
            
            try
            {
                img.Source = new BitmapImage(new Uri(imgUri));
                imageLoaded = true;
            }
            catch (Exception)
            {
                // Second attempt uses the caller's original casing, e.g. "Facebook" first tries
                // "facebook.png" and then "Facebook.png"; for an unrecognized platform both URIs
                // are identical, so the retry is skipped.
                try
                {
                    string fallbackUri = $"pack://application:,,,/Resources/Images/{platform}.png";
                    if (fallbackUri != imgUri)
                    {
                        img.Source = new BitmapImage(new Uri(fallbackUri));
                        imageLoaded = true;
                    }
                }
                catch 
                {
                    // If both fail, we will draw geometry shapes below as fallback
                }
            }

            // When no image loads, YouTube gets a drawn play triangle and every other platform
            // gets its first letter in upper case, or "?" for an empty name.
            if (imageLoaded)
            {
                mainBorder.Child = img;
            }
            else
            {
                // Fallback geometric shapes
                if (platform.Equals("youtube", StringComparison.OrdinalIgnoreCase))
                {
                    // Draw white triangle play button for YouTube
                    var playShape = new System.Windows.Shapes.Path
                    {
                        Fill = Brushes.White,
                        Data = Geometry.Parse("M5,3 L5,17 L17,10 Z")
                    };
                    // The Viewbox scales the path, whose coordinates span roughly 5 to 17, up to
                    // fill the same 28x28 area the image would use.
                    var viewbox = new Viewbox { Width = 28, Height = 28, Child = playShape };
                    mainBorder.Child = viewbox;
                }
                else
                {
                    // Draw first letter of platform
                    var letter = new TextBlock
                    {
                        Text = platform.Length > 0 ? platform.Substring(0, 1).ToUpperInvariant() : "?",
                        Foreground = Brushes.White,
                        FontWeight = FontWeights.Bold,
                        FontSize = 20,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    mainBorder.Child = letter;
                }
            }


            newBtn.Content = mainBorder;

            // glowColor and hoverBgColor are captured by this closure, so each button keeps its
            // own colours without storing them anywhere else.
            newBtn.MouseEnter += (s, e) =>
            {
                if (s is Button b && b.Content is Border border)
                {
                    b.Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = glowColor,
                        BlurRadius = 20,
                        ShadowDepth = 0,
                        Opacity = 0.9
                    };

                    var colorAnim = new ColorAnimation
                    {
                        To = Color.FromArgb(200, hoverBgColor.R, hoverBgColor.G, hoverBgColor.B),
                        Duration = TimeSpan.FromMilliseconds(200)
                    };
                    // Each hover installs a fresh brush starting at alpha 40 white, not the
                    // initial alpha 60 brush, and fades it to the platform colour at alpha 200
                    // over 200 ms.
                    var brush = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255));
                    border.Background = brush;
                    brush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);

                    // Scale-up hover animation
                    var scaleTransform = new ScaleTransform(1.0, 1.0);
                    // A new ScaleTransform at 1.0 replaces any earlier one, so a shrink still in
                    // progress is dropped and the grow always starts from normal size.
                    b.RenderTransform = scaleTransform;
                    b.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

                    var scaleAnim = new DoubleAnimation
                    {
                        To = 1.15,
                        Duration = TimeSpan.FromMilliseconds(200),
                        EasingFunction = new QuadraticEase()
                    };

                    scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
                }
            };

            // Fades whichever brush is current back to alpha 40 white; after the first hover the
            // border never returns to its original alpha 60 background.
            newBtn.MouseLeave += (s, e) =>
            {
                if (s is Button b && b.Content is Border border)
                {
                    b.Effect = null;

                    var colorAnim = new ColorAnimation
                    {
                        To = Color.FromArgb(40, 255, 255, 255),
                        Duration = TimeSpan.FromMilliseconds(200)
                    };
                    // Both animations keep their end value once they finish, so the brush stays at
                    // the faded colour and the scale stays at 1.0 until the next hover.
                    if (border.Background is SolidColorBrush sb)
                    {
                        sb.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);
                    }

                    // Scale-down to normal size
                    if (b.RenderTransform is ScaleTransform scaleTransform)
                    {
                        var scaleAnim = new DoubleAnimation
                        {
                            To = 1.0,
                            Duration = TimeSpan.FromMilliseconds(200),
                            EasingFunction = new QuadraticEase()
                        };

                        scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
                        scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
                    }
                }
            };

            // The click handler reads the URL back from Tag, which is why Tag is set when the
            // button is created.
            newBtn.Click += SocialButton_Click;
            
            panel.Children.Add(newBtn);
        }

        /// <summary>
        /// Does nothing unless the first child of SocialMediaPanel is a Border whose child is a
        /// StackPanel; buttons are added in call order.
        /// </summary>
        private void AddSocialButton(string platform, string url)
        {
            if (SocialMediaPanel.Children.Count > 0 && SocialMediaPanel.Children[0] is Border border)
            {
                if (border.Child is StackPanel panel)
                {
                    AddSocialButtonToPanel(panel, platform, url);
                }
            }
        }

        private void SetSocialButton(Button button, bool show, string url)
        {
        }

        /// <summary>
        /// Blank Tags and URLs that normalize to empty are ignored, and any failure while launching
        /// is swallowed, so a bad link never surfaces an error.
        /// </summary>
        private void SocialButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string url)
            {
                if (!string.IsNullOrWhiteSpace(url))
                {
                    try
                    {
                        var normalizedUrl = NormalizeExternalUrl(url);
                        if (string.IsNullOrWhiteSpace(normalizedUrl)) return;

                        // UseShellExecute = true lets the operating system open the URL with its
                        // default handler instead of treating it as an executable path.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = normalizedUrl,
                            UseShellExecute = true
                        });
                    }
                    catch { }
                }
            }
        }

        private static string NormalizeExternalUrl(string rawUrl)
        {
            var value = (rawUrl ?? "").Trim();
            if (string.IsNullOrWhiteSpace(value))
            {
                return "";
            }

            // A protocol-relative address is given https rather than being parsed as a relative
            // path.
            if (value.StartsWith("//", StringComparison.Ordinal))
            {
                return Uri.TryCreate("https:" + value, UriKind.Absolute, out var protocolRelativeUri) && IsWebUri(protocolRelativeUri)
                    ? protocolRelativeUri.ToString()
                    : "";
            }

            // An address that is already absolute but uses another scheme is rejected here and not
            // retried with an https prefix.
            if (Uri.TryCreate(value, UriKind.Absolute, out var absolutePageUri))
            {
                return IsWebUri(absolutePageUri) ? absolutePageUri.ToString() : "";
            }

            if (Uri.TryCreate("https://" + value, UriKind.Absolute, out var schemeLessUri) && IsWebUri(schemeLessUri))
            {
                return schemeLessUri.ToString();
            }

            return "";
        }

        private static bool IsWebUri(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Safe to call again after the config changes: the timer is created and wired only once,
        /// so Tick never gets a second handler. A missing or disabled config, or blank text, hides
        /// the strip and stops the timer.
        /// </summary>
        private void SetupMarquee()
        {
            if (_newsConfig == null || _newsConfig.DisableMarquee || string.IsNullOrWhiteSpace(_newsConfig.MainMarqueeNews))
            {
                MarqueeBorder.Visibility = Visibility.Collapsed;
                if (_marqueeTimer != null) _marqueeTimer.Stop();
                return;
            }

            TxtMarquee.Text = _newsConfig.MainMarqueeNews;
            MarqueeBorder.Visibility = Visibility.Visible;

            // A border that has just been made visible may not be measured yet; forcing layout
            // gives a real width, so the text starts just past the right edge.
            if (MarqueeBorder.ActualWidth <= 0)
            {
                MarqueeBorder.UpdateLayout();
            }

            _marqueeX = MarqueeBorder.ActualWidth;
            MarqueeTransform.X = _marqueeX;

            if (_marqueeTimer == null)
            {
                _marqueeTimer = new System.Windows.Threading.DispatcherTimer();
                // At one unit per 30 ms tick, the text moves about 33 device-independent units per
                // second.
                _marqueeTimer.Interval = TimeSpan.FromMilliseconds(30);
                _marqueeTimer.Tick += MarqueeTimer_Tick;
            }

            _marqueeTimer.Start();
        }

        /// <summary>
        /// Ticks are skipped while either element has no width yet, so the text does not drift
        /// before layout.
        /// </summary>
        private void MarqueeTimer_Tick(object? sender, EventArgs e)
        {
            if (TxtMarquee.ActualWidth <= 0 || MarqueeBorder.ActualWidth <= 0) return;

            _marqueeX -= 1.0;

            // Wraps only once the text's right end has passed the left edge. With a border 800
            // wide and text 300 wide, X goes from 800 down to -301 in 1101 ticks, then jumps back
            // to 800.
            if (_marqueeX < -TxtMarquee.ActualWidth)
            {
                _marqueeX = MarqueeBorder.ActualWidth;
            }

            MarqueeTransform.X = _marqueeX;
        }

        private void MarqueeBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_newsConfig == null)
            {
                return;
            }
        }

        /// <summary>
        /// The list opens only when its dropdown container is visible; otherwise checking the
        /// toggle keeps the list collapsed.
        /// </summary>
        private void BtnToggleNews_Checked(object sender, RoutedEventArgs e)
        {
            if (CommonNewsDropdownContainer.Visibility != Visibility.Visible)
            {
                CommonNewsListBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                CommonNewsListBorder.Visibility = Visibility.Visible;
            }
        }

        private void BtnToggleNews_Unchecked(object sender, RoutedEventArgs e)
        {
            CommonNewsListBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same launch path as SocialButton_Click, but any FrameworkElement carrying a string Tag
        /// can trigger it.
        /// </summary>
        private void BtnNewsItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element && element.Tag is string url)
            {
                if (!string.IsNullOrWhiteSpace(url))
                {
                    try
                    {
                        var normalizedUrl = NormalizeExternalUrl(url);
                        if (string.IsNullOrWhiteSpace(normalizedUrl)) return;

                        Process.Start(new ProcessStartInfo
                        {
                            FileName = normalizedUrl,
                            UseShellExecute = true
                        });
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Row type with string fields that start empty rather than null and a white default
        /// Foreground.
        /// </summary>
        private class ResetRankingItem
        {
            public string Character { get; set; } = "";
            public string Resets { get; set; } = "";
            public string Level { get; set; } = "";
            public Brush Foreground { get; set; } = Brushes.White;
        }

        private class GuildRankingItem
        {
            /// <summary>
            /// Logo has no initializer and stays null until it is assigned.
            /// </summary>
            public ImageSource Logo { get; set; }
            public string Guild { get; set; } = "";
            public string Score { get; set; } = "";
            public Brush Foreground { get; set; } = Brushes.White;
        }

        private class MasterRankingItem
        {
            public string Character { get; set; } = "";
            public string MasterResets { get; set; } = "";
            public string Resets { get; set; } = "";
            public Brush Foreground { get; set; } = Brushes.White;
        }

        /// <summary>
        /// Timestamp is DateTime.MinValue until set, so an unset entry looks older than any real
        /// one; Items starts as an empty list, never null.
        /// </summary>
        private class RankingCacheEntry<T>
        {
            public DateTime Timestamp { get; set; }
            public List<T> Items { get; set; } = new List<T>();
        }

        private class CmsNewsRow
        {
            public string Title { get; set; } = "";
            public string Url { get; set; } = "";
            public Brush Foreground { get; set; } = Brushes.White;
        }
    }
}
