namespace DG.Tweening { public static class DOTween { } }
