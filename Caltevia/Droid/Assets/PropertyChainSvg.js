// Called from the chain page's body onload: makes the chain SVG scale to the page width.
function addSvgAttributes() {
    var svg = document.getElementsByTagName("svg")[0];
    svg.setAttribute("width", "100%");
    svg.removeAttribute("height");
    svg.setAttribute("preserveAspectRatio", "xMidYMin meet");
}
