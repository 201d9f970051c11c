/*
 * Five command codes, numbered 0 to 4 from SGPM_CLOSE upward.
 */
namespace SGPMVeltalix
{
  internal enum ConmandosSGPM
  {
    SGPM_CLOSE = 0,
    SGPM_REGISTER,
    SGPM_FILLUP,
    SGPM_STOP,
    SGPM_RESTART
  }
}
