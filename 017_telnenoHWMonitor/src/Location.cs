/*
 * Parses a text position such as "-(1,-1)" into optional X and Y coordinates and an inverted flag.
 * Each coordinate maps to a named position (left, center or right; back, center or front) and,
 * from there, to a motion index from 0 to 5 or to a label such as "Back Right (Inverted)".
 * Equality compares only the coordinates.
 */
using System;
using System.Globalization;

namespace telneno.HWMonitor
{
    public class Location
    {
        /// <summary>
        /// Set from a leading '-', which is then stripped; it affects only the text from ToString,
        /// not Equals.
        /// </summary>
        private readonly bool? m_bIsInverted;
        private readonly int? m_nX;
        private readonly int? m_nY;
        private EHorizontalPosition m_eHorizontalPosition;
        private EVerticalPosition m_eVerticalPosition;
        /// <summary>
        /// Caches the label built on the first ToString call.
        /// </summary>
        private string m_sToString;

        /// <summary>
        /// Initialisation des parametres de Location.
        /// </summary>
        public Location(string sLocation)
        {
            // Example: "-(1,-1)" sets the flag, is reduced to "1,-1", and gives X 1 and Y -1.
            // "(-1,0)" does not start with '-', so its flag is false and X is -1.
            m_bIsInverted = sLocation.StartsWith('-');
            sLocation = sLocation.TrimStart('-').Replace("(", "").Replace(")", "");

            // Empty input, or input made only of dashes and parentheses, leaves both coordinates
            // unset, and X and Y then read 0.
            if(string.IsNullOrWhiteSpace(sLocation))
                return;

            // The text is expected to hold both parts around a comma; an empty part leaves that
            // coordinate unset.
            string[] sPosition = sLocation.Split(',');

            if (!string.IsNullOrWhiteSpace(sPosition[0]))
            {
                m_nX = int.Parse(sPosition[0], CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrWhiteSpace(sPosition[1]))
            {
                m_nY = int.Parse(sPosition[1], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// An unset coordinate reads as 0, but the position mapping and Equals still treat it as
        /// unset.
        /// </summary>
        public int X
        {
            get
            {
                if (!m_nX.HasValue)
                    return 0;

                return m_nX.Value;
            }
        }

        public int Y
        {
            get
            {
                if (!m_nY.HasValue)
                    return 0;

                return m_nY.Value;
            }
        }

        /// <summary>
        /// Retourne la position horizontale.
        /// </summary>
        public EHorizontalPosition HorizontalPosition
        {
            get
            {
                // The mapping runs on every read; a value other than -1, 0 or 1, or an unset one,
                // matches no case and leaves the previous field value in place.
                ConvertXToPosition();
                return m_eHorizontalPosition;
            }
        }

        /// <summary>
        /// Retourne la position verticale.
        /// </summary>
        public EVerticalPosition VerticalPosition
        {
            get
            {
                ConvertYToPosition();
                return m_eVerticalPosition;
            }
        }

        /// <summary>
        /// Retourne l'index du moteur a partir de l'emplacement.
        /// </summary>
        public int IndexMotion
        {
            get
            {
                // The front row gives 0, 1, 2 from left to right and the back row gives 3, 4, 5; a
                // vertical center gives -1. Example: X 1 and Y -1 is back right, giving 5.
                if (VerticalPosition == EVerticalPosition.eFront)
                {
                    if (HorizontalPosition == EHorizontalPosition.eLeft)
                        return 0;
                    if (HorizontalPosition == EHorizontalPosition.eRight)
                        return 2;
                    if (HorizontalPosition == EHorizontalPosition.eCenter)
                        return 1;
                }
                else if (VerticalPosition == EVerticalPosition.eBack)
                {
                    if (HorizontalPosition == EHorizontalPosition.eLeft)
                        return 3;
                    if (HorizontalPosition == EHorizontalPosition.eRight)
                        return 5;
                    if (HorizontalPosition == EHorizontalPosition.eCenter)
                        return 4;
                }

                return -1;
            }
        }

        /// <summary>
        /// Converti la coordonnee horizontale en position.
        /// </summary>
        private void ConvertXToPosition()
        {
            switch (m_nX)
            {
                case -1:
                    m_eHorizontalPosition = EHorizontalPosition.eLeft;
                    break;
                case 0:
                    m_eHorizontalPosition = EHorizontalPosition.eCenter;
                    break;
                case 1:
                    m_eHorizontalPosition = EHorizontalPosition.eRight;
                    break;
            }
        }

        /// <summary>
        /// Converti la coordonnee verticale en position.
        /// </summary>
        private void ConvertYToPosition()
        {
            switch (m_nY)
            {
                case -1:
                    m_eVerticalPosition = EVerticalPosition.eBack;
                    break;
                case 0:
                    m_eVerticalPosition = EVerticalPosition.eCenter;
                    break;
                case 1:
                    m_eVerticalPosition = EVerticalPosition.eFront;
                    break;
            }


        }

        /// <summary>
        /// Retourne si les deux objets sont egaux.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Two locations are equal when their nullable X and Y match, with unset equal only to
            // unset; the inverted flag is ignored.
            if (obj == null)
                return false;

            Location oOther = obj as Location;

            if (oOther == null)
                return false;

            return this.m_nX == oOther.m_nX && this.m_nY == oOther.m_nY;
        }

        /// <summary>
        /// Retourne le hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            base.GetHashCode();

            // Both coordinates set gives X XOR Y, so (1,-1) gives -2; otherwise -1.
            if (this.m_nX != null && this.m_nY != null)
                return this.m_nX.Value ^ this.m_nY.Value;

            return -1;
        }

        /// <summary>
        /// Retourne le ToString.
        /// </summary>
        public override string ToString()
        {
            // Only the first call builds the label; later calls return the cached string.
            if (m_sToString is null)
            {
                if (VerticalPosition == EVerticalPosition.eFront)
                {
                    switch (HorizontalPosition)
                    {
                        case EHorizontalPosition.eLeft:
                            m_sToString = "Front Left";
                            break;
                        case EHorizontalPosition.eRight:
                            m_sToString = "Front Right";
                            break;
                        case EHorizontalPosition.eCenter:
                            m_sToString = "Front Center";
                            break;
                        default:
                            m_sToString = "";
                            break;
                    }
                }
                else
                {
                    // Any vertical position other than front, including center, uses the Back
                    // labels.
                    switch (HorizontalPosition)
                    {
                        case EHorizontalPosition.eLeft:
                            m_sToString = "Back Left";
                            break;
                        case EHorizontalPosition.eRight:
                            m_sToString = "Back Right";
                            break;
                        case EHorizontalPosition.eCenter:
                            m_sToString = "Back Center";
                            break;
                        default:
                            m_sToString = "";
                            break;
                    }
                }

                // Example: an inverted location at (1,-1) reads "Back Right (Inverted)".
                if (m_bIsInverted != null && (bool)m_bIsInverted)
                    m_sToString += " (Inverted)";
            }

            return m_sToString;
        }
    }
}
