namespace DalsaVo;

internal static class TestPageWriter
{
    public static string WriteToToolDirectory()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "prueba.html");
        File.WriteAllText(path, $$"""
            <!DOCTYPE html>
            <meta charset="utf-8"><title>DalsaVo - prueba</title>
            <textarea id="ticket" rows="10" cols="70">TIENDA DE PRUEBA
            1 x Cafe                 1.50
            Esta linea es larga a proposito para ver como se corta en la impresora.
            Total                    1.50</textarea>
            <p><button onclick="imprimir()">Imprimir</button></p>
            <p id="respuesta"></p>
            <script>
            function imprimir() {
              fetch('http://localhost:{{AppSettings.Load().Port}}/print', { method: 'POST', body: ticket.value })
                .then(r => r.text(), e => 'Error: ' + e.message)
                .then(t => respuesta.textContent = t);
            }
            </script>
            """);
        return path;
    }
}
