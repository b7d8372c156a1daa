using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace JaldaTo.Integrations.OpenStreetMap
{
    public class MapIconModel
    {
        public int IconSizeX { get; set; }
        public int IconSizeY { get; set; }
        public int IconAnchorX { get; set; }
        public int IconAnchorY { get; set; }
        public int PopupAnchorX { get; set; }
        public int PopupAnchorY { get; set; }
        public string IconUrl { get; set; } = "";
    }
    public class OpenStreetMapModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Label { get; set; } = "";
        public bool Agrupado { get; set; }
        public MapIconModel Icone { get; set; } = null;
    }

    public static class LibOpenStreetMap
    {
        public static string GetMapByLocations(List<OpenStreetMapModel> pListaCoordenadas)
        {
            string htmlMapa = @"<!DOCTYPE html>
                <html>

                <head>
                    <title>Exemplo de Mapa OSM com Rotas e Labels</title>
                    <meta charset=""utf-8"" />
                    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
                    <link rel=""stylesheet"" href=""https://unpkg.com/leaflet@1.7.1/dist/leaflet.css"" />
                    <script src=""https://unpkg.com/leaflet@1.7.1/dist/leaflet.js""></script>
                </head>

                <body>
                    <div id=""map"" style=""width: 100%; height: 100vh;""></div>
                    <script>
                        var map = L.map('map').setView([0, 0], 13); // Configura a posição inicial do mapa e o nível de zoom

                        L.tileLayer('https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png', {
                            maxZoom: 19
                        }).addTo(map);

                        // Adicione marcadores (labels) personalizados
                        [HTML_MESCLADO]
		
                        var polyline = L.polyline(latlngs, { color: 'blue' });

                        // Aproxima a visão do mapa para a rota
                        map.fitBounds(polyline.getBounds());
                    </script>
                </body>

            </html>";

            string html = "";
            int i = 0;
            List<string> nomesLabels = new List<string>();

            foreach (var _OSM in pListaCoordenadas)
            {
                string nomeMarker = $"marker{i}";
                string nomeIcone = $"ico{i}";

                if (_OSM.Icone.IsNotEmpty())
                {
                    html += $"var {nomeIcone} = L.icon({{ iconUrl: '{System.Web.HttpUtility.JavaScriptStringEncode(_OSM.Icone.IconUrl ?? "")}', iconSize: [{_OSM.Icone.IconSizeX}, {_OSM.Icone.IconSizeY}], iconAnchor: [{_OSM.Icone.IconAnchorX}, {_OSM.Icone.IconAnchorY}], popupAnchor: [{_OSM.Icone.PopupAnchorX}, {_OSM.Icone.PopupAnchorY}] }});";
                    html += "var " + nomeMarker + " = L.marker([" + _OSM.Latitude.ToString().Replace(',', '.') + ", " + _OSM.Longitude.ToString().Replace(',', '.') + "],{icon: " + nomeIcone + " }).addTo(map);";
                }
                else
                {
                    html += "var " + nomeMarker + " = L.marker([" + _OSM.Latitude.ToString().Replace(',', '.') + ", " + _OSM.Longitude.ToString().Replace(',', '.') + "]).addTo(map);";
                }

                html += nomeMarker + ".bindPopup(\"" + System.Web.HttpUtility.JavaScriptStringEncode(_OSM.Label ?? "") + "\", { autoClose: false, closeOnClick: false }).openPopup();";

                i++;

                nomesLabels.Add($"{nomeMarker}");
            }

            //coordenadas do trajeto
            html += "var latlngs = [";
            foreach (var nomeLabel in nomesLabels)
            {
                html += $"{nomeLabel}.getLatLng()";
                if (nomeLabel != nomesLabels.Last())
                {
                    html += ", ";
                }
            }
            html += " ];";

            htmlMapa = htmlMapa.Replace("[HTML_MESCLADO]", html);

            return htmlMapa.Trim();
        }
        public static double CalculoHaversine(double lat1, double lon1, double lat2, double lon2)
        {
            // Converter as coordenadas de graus para radianos
            lat1 = ToRadians(lat1);
            lon1 = ToRadians(lon1);
            lat2 = ToRadians(lat2);
            lon2 = ToRadians(lon2);

            // Calcular a distância
            double deltaLat = lat2 - lat1;
            double deltaLon = lon2 - lon1;

            double a = Math.Pow(Math.Sin(deltaLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(deltaLon / 2), 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            // Raio da Terra em quilômetros, multiplicado por 1000 para obter o valor em metros
            double raioTerra = 6371;

            // Calcular a distância final e arredondar para o inteiro mais próximo em metros
            double distanciaMetros = Math.Round(raioTerra * c * 1000);

            return distanciaMetros;
        }

        private static double ToRadians(double graus)
        {
            return graus * Math.PI / 180;
        }

        public static List<OpenStreetMapModel> AgruparCoordenadas(List<OpenStreetMapModel> pListaCoordenadas, int pMetrosTolerancia)
        {
            List<OpenStreetMapModel> listaAgrupada = new List<OpenStreetMapModel>();

            foreach (OpenStreetMapModel _item in pListaCoordenadas)
            {
                if (_item.Agrupado == false)
                {
                    IEnumerable<OpenStreetMapModel> listItem = pListaCoordenadas.Where(x => !x.Agrupado && (x.Latitude != _item.Latitude || x.Longitude != _item.Longitude));

                    foreach (OpenStreetMapModel _itemTolerancia in listItem)
                    {
                        var distanciaCalculada = CalculoHaversine(_item.Latitude, _item.Longitude, _itemTolerancia.Latitude, _itemTolerancia.Longitude);
                        if (distanciaCalculada <= pMetrosTolerancia)
                        {
                            _item.Agrupado = true;
                            _itemTolerancia.Agrupado = true;

                            _item.Label += _itemTolerancia.Label;
                        }
                    }

                    listaAgrupada.Add(_item);
                }
            }

            return listaAgrupada;
        }
    }
}
