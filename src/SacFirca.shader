// Saç maskesi fırçası (SacMaske.Ciz). Deri ağını UV'sine serer ve fırçayı tek kanallı maskeye çizer:
// geçiş 0 (Kes) saçı _Hedef'e dek kısaltır (Min), geçiş 1 (Uzat) _Hedef'e dek uzatır (Max).
Shader "Hidden/Berber/SacFirca"
{
    Properties
    {
        _Merkez ("Merkez (xyz) ve yarıçap (w)", Vector) = (0, 0, 0, 0)
        _Hedef ("Hedef boy", Float) = 0
        _Yumusak ("Yumuşaklık", Float) = 0.35
        _Cevir ("V yönü", Float) = 1
        _Kaydir ("UV kaydırma", Vector) = (0, 0, 0, 0)
    }
    CGINCLUDE
    #include "UnityCG.cginc"
    float4x4 _Nesne;
    float4 _Merkez;
    float _Hedef, _Yumusak, _Cevir;
    float4 _Kaydir;

    struct Giris { float4 konum : POSITION; float2 uv : TEXCOORD0; };
    struct Ara { float4 konum : SV_POSITION; float3 dunya : TEXCOORD0; };

    Ara Kose(Giris g)
    {
        Ara a;
        // The vertex lands at its uv (shifted by _Kaydir); _Cevir -1 mirrors the rows.
        float2 uv = g.uv + _Kaydir.xy;
        a.konum = float4(uv.x * 2 - 1, (uv.y * 2 - 1) * _Cevir, 0.5, 1);
        a.dunya = mul(_Nesne, float4(g.konum.xyz, 1)).xyz;
        return a;
    }

    // 1 within _Merkez.w × (1 − _Yumusak) of the centre, smoothly 0 at _Merkez.w.
    float Agirlik(float3 p)
    {
        float d = distance(p, _Merkez.xyz);
        float ic = _Merkez.w * (1 - _Yumusak);
        return d <= ic ? 1 : 1 - smoothstep(ic, _Merkez.w, d);
    }

    float4 Kes(Ara a) : SV_Target { return lerp(1, _Hedef, Agirlik(a.dunya)); }
    float4 Uzat(Ara a) : SV_Target { return _Hedef * Agirlik(a.dunya); }
    ENDCG

    SubShader
    {
        Cull Off ZWrite Off ZTest Always
        ColorMask R
        Pass
        {
            BlendOp Min
            Blend One One
            CGPROGRAM
            #pragma vertex Kose
            #pragma fragment Kes
            ENDCG
        }
        Pass
        {
            BlendOp Max
            Blend One One
            CGPROGRAM
            #pragma vertex Kose
            #pragma fragment Uzat
            ENDCG
        }
    }
}
