/*
 * Screen controller that declares nothing itself; all of its behaviour comes from
 * BaseKrakenScreenController.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class KrakenSplashScreenController : BaseKrakenScreenController {
}
