using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
